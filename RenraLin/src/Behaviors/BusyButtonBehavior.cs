/*
 * Swaps a Button's text for BusyText while IsBusy is true and puts back the text it captured at
 * attach time when IsBusy clears. This sits on top of the base behavior, which also disables the
 * button and adjusts its color and opacity.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RenraLin.Behaviors
{
	public class BusyButtonBehavior : BusyGenericVisualElemenBehavior<Button>
    {
        public static readonly BindableProperty BusyTextProperty = BindableProperty.Create(nameof(BusyText), typeof(string), typeof(BusyButtonBehavior));

        string _buttonText;

        public string BusyText
        {
            get => (string)GetValue(BusyTextProperty);
            set => SetValue(BusyTextProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsBusy) && _visualElement != null)
            {
                // A null BusyText keeps the captured text even while busy. Text set on the button
                // after attaching is replaced by the captured text on the next IsBusy change.
                _visualElement.Text = IsBusy && BusyText != null ? BusyText : _buttonText;
            }

            base.OnPropertyChanged(propertyName);
        }

        protected override void OnAttachedTo(Button bindable)
        {
            // The text is read once, before the base attach stores the element, so later IsBusy
            // changes always go back to this value.
            _buttonText = bindable.Text;

            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Button bindable)
        {
            _buttonText = null;

            base.OnDetachingFrom(bindable);
        }
    }
}
