/*
 * Manages virtual cards and their points by reading the virtual card config and posting JSON to a
 * REST backend. The create, add-provider, remove-provider and redeem methods all go through
 * ServiceInvoke. It checks the disable switch and backend endpoint, picks an authenticator, sends
 * a POST and reports the outcome through optional callbacks. Card lookup goes through a database
 * repository resolved per call instead of the REST client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObraLor.Abstractions.Repositories;
using ObraLor.Abstractions.Services;
using RenraLin.Backend.Firebase.Abstractions;
using RenraLin.Helpers;
using RenraLin.Services.Diagnostics.Abstraction;
using RestSharp;
using RestSharp.Authenticators;
using ObraLor.DTOs;
using ObraLor.Models;

namespace ObraLor.Services
{
    public class VirtualCardService : IVirtualCardService
    {
        public VirtualCardService(ISynoRioConfigRepository synoRioConfigRepository, ILoggingService loggingService, IDebugService debugService)
        {
            _synoRioConfigRepository = synoRioConfigRepository ?? throw new ArgumentNullException(nameof(synoRioConfigRepository));
            _loggingService = loggingService;
            _debugService = debugService;
        }

        /// <summary>
        /// The disable flag is ignored, and the service reported enabled, only when both the debug
        /// service and the config's DebugModeOn are on. A missing config reads as enabled.
        /// </summary>
        public async Task<bool> IsVirtualCardServiceDisable()
        {
            var virtualCardConfig = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
            if (_debugService?.IsDebugOn == true && virtualCardConfig?.DebugModeOn == true)
                return false;
            return virtualCardConfig?.IsDisable == true;
        }

        public async Task<VirtualCard> GetVirtualCard(string cardId, string accessToken, Action serviceFailed = null)
        {
            if (string.IsNullOrEmpty(cardId) || string.IsNullOrEmpty(accessToken))
            {
                return null;
            }

            // A repository is resolved per call for the "VirtualCard" store, with the caller's
            // token passed as "accessKey".
            var databaseService = DIService.Instance.Get<IDatabaseRepository>("VirtualCard", new KeyValuePair<string, object>("accessKey", accessToken));

            VirtualCard result = null;
            try
            {
                result = await databaseService.GetItemAsync<VirtualCard>(cardId);
            }
            catch (Exception ex)
            {
                // Lookup exceptions are swallowed without logging, so the caller gets null plus
                // the callback.
                serviceFailed?.Invoke();
            }

            return result;
        }

        /// <summary>
        /// With no URL, resource, credentials or token, the POST goes to the backend endpoint root
        /// with no authenticator.
        /// </summary>
        public async Task<VirtualCard> CreateVirtualCard(VirtualCardItem item, Action serviceNotAvailableAction = null, Action<string> serviceFailedCustomErrorAction = null, Action serviceFailed = null)
        {
            var result = await ServiceInvoke<VirtualCardItem, VirtualCardResult>(null, null, null, null, null, null, item, serviceNotAvailableAction, serviceFailedCustomErrorAction, serviceFailed);
            return result?.VirtualCard;
        }

        public async Task<bool> AddPointsProvider(string username, string password, VirtualCardAddRemovePointsProviderItem item, Action serviceNotAvailableAction = null, Action<string> serviceFailedCustomErrorAction = null, Action serviceFailed = null)
        {
            // item is dereferenced here, before ServiceInvoke can check it, so it must not be
            // null. A non-null GoogleIdToken selects the bearer-with-type branch, and username and
            // password are used only when the token is null.
            var result = await ServiceInvoke<VirtualCardAddRemovePointsProviderItem, VirtualCardServiceResult>(null, "addpointsprovider", username, password, item.GoogleIdToken, "GoogleIdToken", item, serviceNotAvailableAction, serviceFailedCustomErrorAction, serviceFailed);
            return result?.Success ?? false;
        }

        public async Task<bool> RemovePointsProvider(string username, string password, VirtualCardAddRemovePointsProviderItem item, Action serviceNotAvailableAction = null, Action<string> serviceFailedCustomErrorAction = null, Action serviceFailed = null)
        {
            var result = await ServiceInvoke<VirtualCardAddRemovePointsProviderItem, VirtualCardServiceResult>(null, "removepointsprovider", username, password, item.GoogleIdToken, "GoogleIdToken", item, serviceNotAvailableAction, serviceFailedCustomErrorAction, serviceFailed);
            return result?.Success ?? false;
        }

        public async Task<VirtualCardServiceResult> RedeemPoints(string requestUrl, string username, string password, VirtualCardRedeemPointsItem item, Action serviceNotAvailableAction = null, Action<string> serviceFailedCustomErrorAction = null, Action serviceFailed = null)
        {
            return await ServiceInvoke<VirtualCardRedeemPointsItem, VirtualCardServiceResult>(requestUrl, null, username, password, item.GoogleIdToken, "GoogleIdToken", item, serviceNotAvailableAction, serviceFailedCustomErrorAction, serviceFailed);
        }

        #region Private methods

        /// <summary>
        /// Returns null when the service is disabled, has no endpoint or has no item, when the
        /// transport fails, or when an exception is thrown. It returns the deserialized result,
        /// successful or not, once the backend answers.
        /// </summary>
        private async Task<TResult> ServiceInvoke<TParam, TResult>(string requestUrl = null, string endpointResource = null, string username = null, string password = null, string accessToken = null, string tokenType = null, TParam item = null, Action serviceNotAvailableAction = null, Action<string> serviceFailedCustomErrorAction = null, Action serviceFailed = null) where TParam : class where TResult : VirtualCardServiceResult
        {
            TResult result = null;
            try
            {
                var config = await _synoRioConfigRepository.GetVirtualCardConfigAsync();
                var backendEndpoint = config?.BackendEndpoint;

                // IsVirtualCardServiceDisable fetches the config a second time. A disabled service
                // or a missing endpoint invokes only serviceNotAvailableAction.
                if (await IsVirtualCardServiceDisable() || backendEndpoint == null)
                {
                    serviceNotAvailableAction?.Invoke();
                    return result;
                }

                if (item == null)
                    return result;

                // A non-empty requestUrl replaces the configured endpoint as the client base, as
                // RedeemPoints uses it.
                var client = string.IsNullOrEmpty(requestUrl) ? new RestClient(backendEndpoint) : new RestClient(requestUrl);
                // Authenticators are chosen in order: a token with a type, then a token alone,
                // then basic credentials. When both username and password are missing, no header
                // is added.
                if (accessToken != null && tokenType != null)
                {
                    client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(accessToken, tokenType);
                }
                else if (accessToken != null)
                {
                    client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(accessToken);
                }
                else if (username != null && password != null)
                {
                    client.Authenticator = new HttpBasicAuthenticator(username, password);
                }

                var request = string.IsNullOrEmpty(endpointResource) ? new RestRequest(Method.POST) : new RestRequest(endpointResource, Method.POST);
                if (item != null)
                {
                    request.AddJsonBody(item);
                }

                // The current UI language code is sent on every request as the "lang" query
                // parameter.
                request.AddQueryParameter("lang", LocalizationHelper.GetCurrentLanguageCode());
                var response = await client.ExecuteAsync<TResult>(request);
                // A non-successful HTTP outcome fires serviceFailed and logs
                // response.ErrorException, then returns null.
                if (!response.IsSuccessful)
                {
                    serviceFailed?.Invoke();
                    _loggingService?.LogException(response.ErrorException);
                    return result;
                }

                result = response.Data;
                // A custom error sends its message to serviceFailedCustomErrorAction without
                // logging. Any other error text fires serviceFailed and is logged as an
                // InvalidOperationException, and a failure without text fires only serviceFailed.
                if (result?.Success != true)
                {
                    if (result?.Error != null)
                    {
                        if (result.IsCustomError)
                        {
                            serviceFailedCustomErrorAction?.Invoke(result.Error);
                        }
                        else
                        {
                            serviceFailed?.Invoke();
                            _loggingService?.LogException(new InvalidOperationException(result.Error));
                        }
                    }
                    else
                    {
                        serviceFailed?.Invoke();
                    }
                    // The unsuccessful result is still returned, so bool callers read Success as
                    // false and RedeemPoints callers can inspect Error.
                    return result;
                }

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are logged but fire no callback, so a caller relying only on
                // callbacks gets no signal.
                _loggingService?.LogException(ex);
                return result;
            }
        }

        #endregion

        #region Private Readonly ILoggingService

        /// <summary>
        /// Only the config repository is required. Logging and debug services may be null and are
        /// always reached through null-conditional calls.
        /// </summary>
        private readonly ISynoRioConfigRepository _synoRioConfigRepository;
        private readonly ILoggingService _loggingService;
        private readonly IDebugService _debugService;
        #endregion
    }
}
