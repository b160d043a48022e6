/*
 * Holds the endpoint's reply, deserialized from JSON; Success and Error come from the response
 * body.
 */
namespace RenraLin.Translations.Models
{
    public class TranslationResult
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public string TranslatedText { get; set; }

        public string SourceText { get; set; }

        public string DetectedLanguage { get; set; }
    }
}
