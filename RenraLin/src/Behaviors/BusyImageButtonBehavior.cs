/*
 * Swaps an ImageButton's Source for Image while IsBusy is true and puts back the source captured
 * at attach time afterwards. This runs alongside the base behavior's enable, color and opacity
 * handling, and follows the same IsBusy-driven flow.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RenraLin.Behaviors
{
	public class BusyImageButtonBehavior : BusyGenericVisualElemenBehavior<ImageButton>
    {
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(BusyImageButtonBehavior));

        ImageSource _initialImage;

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsBusy) && _visualElement != null)
                _visualElement.Source = IsBusy && Image != null ? Image : _initialImage;

            base.OnPropertyChanged(propertyName);
        }

        protected override void OnAttachedTo(ImageButton bindable)
        {
            // The source is captured before the base attach, so it is in place before any IsBusy
            // change can be applied.
            _initialImage = bindable.Source;

            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(ImageButton bindable)
        {
            _initialImage = null;

            base.OnDetachingFrom(bindable);
        }
    }
}
