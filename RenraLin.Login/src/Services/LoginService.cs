/*
 * Performs a login by posting the item as a JSON body to the given URL with RestSharp and
 * deserializing the reply into a LoginResult. A null return means no reply: a null URL, an
 * unsuccessful response, or any exception. Failures go to the logging service, which may be null.
 */
using RenraLin.Login.Abstractions;
using RenraLin.Login.Models;
using RenraLin.Logging.Abstractions;
using RestSharp;
using System;
using System.Threading.Tasks;

namespace RenraLin.Login.Services
{
    public class LoginService : ILoginService
    {
        private readonly ILoggingService _loggingService;

        public LoginService(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public async Task<LoginResult> Login(string requestUrl, LoginItem item, string lang = null)
        {
            try
            {
                // Nothing is sent without a URL, and callers must handle the null result.
                if (requestUrl == null)
                {
                    return null;
                }

                var client = new RestClient(requestUrl);
                var request = new RestRequest(Method.POST);

                if (item != null)
                {
                    request.AddJsonBody(item);
                }

                // The language is passed as a query parameter, not inside the body.
                if (lang != null)
                {
                    request.AddQueryParameter("lang", lang);
                }

                var response = await client.ExecuteAsync<LoginResult>(request);
                if (!response.IsSuccessful)
                {
                    _loggingService?.LogException(response.ErrorException, null);
                    return null;
                }

                // A reply whose Success is false or missing is still returned, so callers read
                // Error and the flags themselves.
                if (response.Data?.Success != true)
                {
                    // log error if the API doesn't throw it
                    if (response.Data?.Error != null)
                    {
                        _loggingService?.LogException(new InvalidOperationException(response.Data.Error), null);
                    }
                }

                return response.Data;
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed and reported as a null result.
                _loggingService?.LogException(ex, null);
                return null;
            }
        }
    }
}
