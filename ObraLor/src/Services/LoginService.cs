/*
 * Logs users in through the RenraLin login service, adding the current language code, and can
 * cache successful results in the cache service. CachedLogin makes each entry expire shortly
 * before the returned token does, while the overload taking expireIn uses a fixed lifetime.
 */
using System;
using System.Threading.Tasks;
using ObraLor.Abstractions.Services;
using RenraLin.Cache.Abstractions;
using RenraLin.Helpers;
using RenraLin.Login.Abstractions;
using RenraLin.Login.Models;

namespace ObraLor.Services
{
    public class LoginService : ObraLor.Abstractions.Services.ILoginService
    {
        #region Constants

        /// <summary>
        /// Subtracted from the token lifetime so a cached login lapses before its token does; a
        /// token lasting 3600 seconds is cached for 3590.
        /// </summary>
        const int TOKENIDEXPIRESIN_THRESHOLD = 10; // In seconds

        #endregion

        #region Members

        readonly RenraLin.Login.Abstractions.ILoginService _loginService;
        readonly ICacheService _cacheService;

        #endregion

        #region Constructors

        /// <summary>
        /// Both dependencies are required; a null one throws ArgumentNullException.
        /// </summary>
        public LoginService(RenraLin.Login.Abstractions.ILoginService loginService, ICacheService cacheService)
        {
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _cacheService = cacheService ?? throw new ArgumentNullException(nameof(cacheService));
        }

        #endregion

        #region Public Methods

        public async Task<LoginResult> Login(string requestUrl, LoginItem item)
        {
            // The current language code is sent with every login request.
            return await _loginService.Login(requestUrl, item, LocalizationHelper.GetCurrentLanguageCode()).ConfigureAwait(false);
        }

        public async Task<LoginResult> CachedLogin(string requestUrl, LoginItem item)
        {
            // The key is built from provider, username, email and Google token, so each account
            // gets its own cache entry. A null item gives a key built from nulls.
            var key = _cacheService.BuildKey(item?.Provider, item?.Username, item?.Email, item?.GoogleIdToken);
            return await _cacheService.GetAsync(
                key,
                async () =>
                {
                    var result = await Login(requestUrl, item).ConfigureAwait(false);
                    // A failed or null result turns into null, so the cache factory never yields
                    // an unsuccessful LoginResult.
                    return result?.Success == true ? result : null;
                },
                false,
                data => Task.FromResult<TimeSpan?>(TimeSpan.FromSeconds(data.TokenIdExpiresIn - TOKENIDEXPIRESIN_THRESHOLD))).ConfigureAwait(false);
        }

        /// <summary>
        /// Keys start with "LoginResult" ahead of the same parts CachedLogin uses, and entries last
        /// expireIn seconds whatever the token lifetime; 300 gives five minutes.
        /// </summary>
        public async Task<LoginResult> Login(string requestUrl, double expireIn, LoginItem item)
        {
            // Each account gets its own cache entry, with a key built as in CachedLogin.
            return await _cacheService.GetAsync(
                _cacheService.BuildKey("LoginResult", item?.Provider, item?.Username, item?.Email, item?.GoogleIdToken),
                async () =>
                {
                    var result = await _loginService.Login(requestUrl, item, LocalizationHelper.GetCurrentLanguageCode()).ConfigureAwait(false);
                    return result?.Success == true ? result : null;
                },
                false,
                TimeSpan.FromSeconds(expireIn)).ConfigureAwait(false);
        }

        #endregion
    }
}
