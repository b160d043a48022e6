/*
 * Payload serialized as the JSON body of each translation request.
 */
namespace RenraLin.Translations.Models
{
    public class TranslationItem
    {
        public string InputText { get; set; }

        public string To { get; set; }
    }
}
