/*
 * Bindable filter option. Setting Value raises a property change every time, while IsApplying and
 * IsInitialFilter are plain properties that raise none.
 */
using Xamarin.Forms;

namespace ObraLor.DTOs
{
    public class FilterOption : BindableObject
    {
        private string _value;

        public string Value
        {
            get => _value;

            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public bool IsApplying { get; set; }

        public bool IsInitialFilter { get; set; }
    }
}
