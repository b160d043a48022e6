/*
 * An Image that acts as a tappable toggle. A tap scales it up, flips Checked unless DisableToggle
 * is set, and scales it back. It then raises Clicked and runs Command with BindingContext as the
 * parameter. Source follows Checked, showing CheckedImage or UncheckedImage, but only when both
 * images are set. Because the flip happens between the two animations, Clicked handlers and the
 * command already see the new Checked value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamanimation;
using Xamarin.Forms;

namespace RenraLin.Controls
{
    public class ToogleImageButton : Image
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ToogleImageButton), null, BindingMode.OneWay);
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(ToogleImageButton), false, BindingMode.OneWay);
        public static readonly BindableProperty UncheckedImageProperty = BindableProperty.Create(nameof(UncheckedImage), typeof(ImageSource), typeof(ToogleImageButton), null, BindingMode.OneWay);
        public static readonly BindableProperty CheckedImageProperty = BindableProperty.Create(nameof(CheckedImage), typeof(ImageSource), typeof(ToogleImageButton), null, BindingMode.OneWay);
        public static readonly BindableProperty DisableToggleProperty = BindableProperty.Create(nameof(DisableToggle), typeof(bool), typeof(ToogleImageButton), false, BindingMode.OneWay);

        public event EventHandler Clicked;

        public ToogleImageButton()
        {
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // The current scale is kept so the second animation returns to it. Example: at
                    // scale 1 the image grows to 1.5, then goes back to 1.
                    var scale = Scale;
                    await this.Animate(new ScaleToAnimation { Duration = "100", Scale = scale * 1.5 });

                    if (!DisableToggle)
                    {
                        Checked = !Checked;
                    }

                    await this.Animate(new ScaleToAnimation { Duration = "100", Scale = scale });

                    // This is raised after the toggle and both animations have finished, so
                    // listeners see the final state.
                    Clicked?.Invoke(this, new EventArgs());

                    // A null Command, or one whose CanExecute is false, is skipped. The parameter
                    // is the control's BindingContext, not the Checked value.
                    if (Command?.CanExecute(BindingContext) == true)
                        Command?.Execute(BindingContext);
                })
            });
        }

        public ICommand Command
        {
            get => GetValue(CommandProperty) as ICommand;
            set => SetValue(CommandProperty, value);
        }

        public ImageSource UncheckedImage
        {
            get => GetValue(UncheckedImageProperty) as ImageSource;
            set => SetValue(UncheckedImageProperty, value);
        }

        public ImageSource CheckedImage
        {
            get => GetValue(CheckedImageProperty) as ImageSource;
            set => SetValue(CheckedImageProperty, value);
        }

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public bool DisableToggle
        {
            get => (bool)GetValue(DisableToggleProperty);
            set => SetValue(DisableToggleProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A change to any of the three inputs recomputes the shown image, so setting the
            // images after Checked still gives the right picture.
            if (propertyName == nameof(Checked) || propertyName == nameof(CheckedImage) || propertyName == nameof(UncheckedImage))
            {
                // If either image is null, Source is left alone. This lets Source be set directly
                // on the control instead.
                if (CheckedImage != null && UncheckedImage != null)
                {
                    Source = Checked ? CheckedImage : UncheckedImage;
                }
            }
            base.OnPropertyChanged(propertyName);
        }
    }
}
