/*
 * Builds the formatted details text for a SynoRio as an address section and a description section,
 * each under a bold heading. When translation is enabled and the text needs it, the description is
 * translated on the fly. The translation service is resolved through DIService and awaited, which
 * is why the method is async.
 */
using System;
using System.Threading.Tasks;
using ObraLor.Abstractions.Services;
using ObraLor.Models;
using ObraLor.Resources.Localization;
using ObraLor.Services;
using RenraLin.Helpers;
using RenraLin.Translations.Models;
using Xamarin.Forms;

namespace ObraLor.Helpers
{
    public class ViewModelsHelper
    {
        public static async Task<FormattedString> GetDetailsToFormattedString(
            string address, string description, bool descriptionIsLocalizedText,
            bool descriptionHasLocalizedText,TranslationsConfig translationsConfig, string translationKey)
        {
            var formattedString = new FormattedString();

            // A null or whitespace-only address skips the whole section; otherwise two newlines
            // follow the address and leave a blank line before the description.
            if (!string.IsNullOrWhiteSpace(address))
            {
                formattedString.Spans.Add(new Span { Text = AppResources.SynoRioDetailsToFormattedStringAddress, FontAttributes = FontAttributes.Bold });
                formattedString.Spans.Add(new Span { Text = Environment.NewLine });
                formattedString.Spans.Add(new Span { Text = address });
                formattedString.Spans.Add(new Span { Text = Environment.NewLine });
                formattedString.Spans.Add(new Span { Text = Environment.NewLine });
            }
            if (!string.IsNullOrWhiteSpace(description))
            {
                formattedString.Spans.Add(new Span { Text = AppResources.SynoRioDetailsToFormattedStringDescription, FontAttributes = FontAttributes.Bold });
                formattedString.Spans.Add(new Span { Text = Environment.NewLine });

                var finalDescription = description;

                // A null config or IsDisable set to true keeps the original text; IsDisable null
                // counts as enabled.
                if (translationsConfig != null && translationsConfig.IsDisable != true)
                {
                    // Translate plain text when IsDefaultLanguageCode is false for the banner
                    // default localizations, or translate localized text that lacks a
                    // localization. For example, true for both flags never translates.
                    if ((!descriptionIsLocalizedText &&
                        !LocalizationHelper.IsDefaultLanguageCode(GlobalSettings.BANNER_BACKEND_DEFAULTLOCALIZATIONS))
                        || (descriptionIsLocalizedText && !descriptionHasLocalizedText))
                    {
                        var translationResult = await DIService.Instance.Get<ITranslationsService>().Translate(
                            translationsConfig.BackendEndpoint,
                            translationKey, translationsConfig.ExpireIn,
                            description,
                            LocalizationHelper.GetCurrentLanguageCode(),
                        translationsConfig.Timeout);

                        // A null or unsuccessful result keeps the untranslated description instead
                        // of failing.
                        if (translationResult?.Success == true)
                        {
                            finalDescription = translationResult.TranslatedText;
                        }
                    }
                }

                formattedString.Spans.Add(new Span { Text = finalDescription });
            }

            return formattedString;
        }
    }
}
