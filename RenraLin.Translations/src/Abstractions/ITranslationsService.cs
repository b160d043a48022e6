/*
 * Declares the contract for sending text to a translation endpoint.
 */
using System.Threading.Tasks;
using RenraLin.Translations.Models;

namespace RenraLin.Translations.Abstractions
{
    public interface ITranslationsService
    {
        Task<TranslationResult> Translate(string requestUrl, string inputText, string to, int? timeout);
    }
}
