/*
 * Service call outcome whose Error and Message setters store the localized text rather than the
 * raw value that was assigned.
 */
using RenraLin.Helpers;

namespace ObraLor.DTOs
{
    public class ServiceInvokeResult
    {
        private string _error;
        public bool Success { get; set; }

        public string Error
        {
            get => _error;

            set
            {
                // The getter returns the localized form, so reading the value back may differ from
                // what was assigned.
                _error = LocalizationHelper.GetLocalizedText(value);
            }
        }

        public bool IsCustomError { get; set; }

        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                _message = LocalizationHelper.GetLocalizedText(value);
            }
        }
    }
}
