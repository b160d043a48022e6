/*
 * Builds one swipe action's content in code: a vertically centred stack, inside 5 units of
 * padding, with a centred image 25 high above a 12-point centred label. Icon, Text and TextColor
 * read and write those two children directly, so the view keeps no state of its own.
 */
using Xamarin.Forms;

namespace ObraLor.Views.Templates
{
    /// <summary>
    /// The content of one swipe action on a points row: an icon above its text.
    /// </summary>
    public class AccumulatedPointsSwipeItemView : ContentView
    {
        private readonly Image _icon = new Image { HeightRequest = 25, HorizontalOptions = LayoutOptions.Center };
        private readonly Label _text = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center };

        public AccumulatedPointsSwipeItemView()
        {
            Padding = new Thickness(5);
            Content = new StackLayout { VerticalOptions = LayoutOptions.Center, Children = { _icon, _text } };
        }

        /// <summary>
        /// These are plain properties, not bindable ones, so they can be set in code or XAML but
        /// cannot be the target of a binding.
        /// </summary>
        public ImageSource Icon
        {
            get => _icon.Source;
            set => _icon.Source = value;
        }

        public string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public Color TextColor
        {
            get => _text.TextColor;
            set => _text.TextColor = value;
        }
    }
}
