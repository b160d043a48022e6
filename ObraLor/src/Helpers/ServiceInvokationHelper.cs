/*
 * POSTs an optional JSON body with query parameters to a REST endpoint using RestSharp, and
 * deserializes the reply as TResult. The result is returned only when the HTTP call succeeds and
 * the result's Success is true. Every failure returns null and is reported through callbacks or
 * logging rather than thrown, so callers must treat null as failure. Only one authentication
 * scheme is applied, in priority order: token with type, token alone, then basic credentials.
 */
using ObraLor.DTOs;
using ObraLor.Abstractions.Services;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObraLor.Helpers
{
    public class ServiceInvokationHelper
    {
        /// <summary>
        /// TResult must derive from ServiceInvokeResult, which supplies the Success, Error and
        /// IsCustomError fields checked below.
        /// </summary>
        public static async Task<TResult> ServiceInvoke<TBody, TResult>(
            string endpoint,
            string endpointResource = null,
            TBody body = null,
            IDictionary<string, string> parameters = null,
            string username = null,
            string password = null,
            string accessToken = null,
            string tokenType = null,
            Action serviceNotAvailableAction = null,
            Action<string> serviceFailedCustomErrorAction = null,
            Action serviceFailed = null,
            ILoggingService loggingService = null
            ) where TBody : class where TResult : ServiceInvokeResult
        {
            try
            {
                if (string.IsNullOrEmpty(endpoint))
                {
                    serviceNotAvailableAction?.Invoke();
                    return null;
                }

                //Prepare Client
                var client = new RestClient(endpoint);

                //Prepare Client (Security Scheme)
                if (accessToken != null && tokenType != null)
                {
                    // tokenType is used as the scheme word in the Authorization header in place of
                    // the default.
                    client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(accessToken, tokenType);
                }
                else if (accessToken != null)
                {
                    //This defaults to Bearer
                    client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(accessToken);
                }
                else if (username != null && password != null)
                {
                    // Basic credentials apply only when no access token was given and both
                    // username and password are set.
                    client.Authenticator = new HttpBasicAuthenticator(username, password);
                }

                //Prepare request
                var request = string.IsNullOrEmpty(endpointResource)
                    ? new RestRequest(Method.POST)
                    : new RestRequest(endpointResource, Method.POST);

                //Serialized body
                if (body != null)
                {
                    request.AddJsonBody(body);
                }

                //Prepare request (Paramaters)
                if (parameters?.Any() == true)
                {
                    // Parameters go into the query string even though the request is a POST.
                    parameters.ToList().ForEach(e =>
                    {
                        request.AddQueryParameter(e.Key, e.Value);
                    });
                }

                //Call REST API and handle response
                var response = await client.ExecuteAsync<TResult>(request);

                // A transport failure or an unsuccessful HTTP status both land here; serviceFailed
                // runs before logging.
                if (!response.IsSuccessful)
                {
                    serviceFailed?.Invoke();
                    loggingService?.LogException(response.ErrorException);
                    return null;
                }

                var result = response.Data;

                // A null Data, such as an empty or undeserializable body, counts as failure and
                // reaches the plain serviceFailed branch.
                if (result?.Success != true)
                {
                    if (result?.Error != null)
                    {
                        // A custom error passes its message to the caller and is not logged; any
                        // other error message is wrapped in an exception and logged.
                        if (result.IsCustomError)
                        {

                            serviceFailedCustomErrorAction?.Invoke(result.Error);
                        }
                        else
                        {
                            serviceFailed?.Invoke();
                            loggingService?.LogException(new InvalidOperationException(result.Error));
                        }
                    }
                    else
                    {
                        serviceFailed?.Invoke();
                    }

                    return null;
                }

                return result;
            }
            catch (Exception ex)
            {
                loggingService?.LogException(ex);
                return null;
            }
        }
    }
}
