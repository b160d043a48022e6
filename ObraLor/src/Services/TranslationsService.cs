/*
 * Translates text through the injected translation backend and keeps the result in the cache
 * service under the caller's key. Only successful results come out of the cache factory; any other
 * result becomes null.
 */
using System;
using System.Threading.Tasks;
using ObraLor.Abstractions.Services;
using RenraLin.Cache.Abstractions;
using RenraLin.Translations.Models;

namespace ObraLor.Services
{
    public class TranslationsService : ITranslationsService
    {
        public TranslationsService(RenraLin.Translations.Abstractions.ITranslationsService translationsService, ICacheService cacheService)
        {
            _translationsService = translationsService ?? throw new ArgumentNullException(nameof(translationsService));
            _cacheService = cacheService ?? throw new ArgumentNullException(nameof(cacheService));
        }

        public async Task<TranslationResult> Translate(string requestUrl, string cacheKey, double? expireIn, string inputText, string to, int? timeout)
        {
            // The expiry is either the global translations timeout or expireIn read as days, so
            // expireIn 0.5 becomes TimeSpan.FromDays(0.5), which is 12 hours.
            return await _cacheService.GetAsync(cacheKey, async () =>
            {
                var translationTemp = await _translationsService.Translate(requestUrl, inputText, to, timeout).ConfigureAwait(false);
                // A null or unsuccessful translation is turned into null, so callers get either a
                // successful TranslationResult or null, never a failed result object.
                return translationTemp?.Success == true ? translationTemp : null;
            }, false, expireIn == null ? GlobalSettings.TRANSLATIONS_CACHE_TIMEOUT : TimeSpan.FromDays(expireIn.Value));
        }

        #region Private Readonly ITranslationsService

        private readonly RenraLin.Translations.Abstractions.ITranslationsService _translationsService;
        private readonly ICacheService _cacheService;

        #endregion
    }
}
