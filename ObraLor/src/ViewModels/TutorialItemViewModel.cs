/*
 * Holds one tutorial entry. Its Image setter turns a plain file name into a remote storage URL
 * that contains the language code and the lowercased platform name.
 */
using System;
using RenraLin.Helpers;
using ObraLor.Models;
using Xamarin.Forms;

namespace ObraLor.ViewModels
{
    public class TutorialItemViewModel
    {
        private string _image;

        public string Title { get; set; }

        public string Image
        {
            get => _image;
            set
            {
                if (value == null)
                {
                    _image = null;
                    return;
                }

                // Uses the "default" folder when the current language is not one of the configured
                // languages.
                string lang = LocalizationHelper.IsConfiguredLanguageCode(GlobalSettings.CONFIGURED_LANGUAGES) ? LocalizationHelper.GetCurrentLanguageCode() : "default";

                // Example: on Android the platform segment is "android".
                _image = $"https://firebasestorage.googleapis.com/v0/b/tutorial-storage.example/o/config%2Ftutorial%2F{lang}%2F{Device.RuntimePlatform.ToLower()}%2F{value}?alt=media";
            }
        }
    }
}
