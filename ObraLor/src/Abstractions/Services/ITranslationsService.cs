/*
 * Contract that translates input text into a target language through a request URL, with a cache
 * key, an optional expiry and an optional timeout.
 */
using System.Threading.Tasks;
using RenraLin.Translations.Models;

namespace ObraLor.Abstractions.Services
{
    public interface ITranslationsService
    {
        Task<TranslationResult> Translate(string requestUrl, string cacheKey, double? expireIn, string inputText, string to, int? timeout);
    }
}
