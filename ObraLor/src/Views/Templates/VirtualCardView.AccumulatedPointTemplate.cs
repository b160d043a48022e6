/*
 * Builds, in code, the view for one row of the virtual card's accumulated-points list.
 * LoadDataTemplate calls CreateAccumulatedPointView, which places a three-column card inside a
 * SwipeView and gets every side action from CreateSwipeItem. Display fields bind to the row's own
 * data, while each command binding goes through CreateViewModelBinding to the nearest
 * VirtualCardViewModel up the tree, with the row item as parameter. Colors and the converter come
 * from Application.Current.Resources, so those keys must exist before any row is built.
 */
using ObraLor.Resources.Localization;
using ObraLor.ViewModels;
using RenraLin.Extensions;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObraLor.Views.Templates
{
    public partial class VirtualCardView : ContentView
    {
        /// <summary>
        /// The item template of the accumulated points list; each item is built by
        /// CreateAccumulatedPointView.
        /// </summary>
        private sealed class AccumulatedPointTemplate
        {
            internal object[] parentValues;
            internal VirtualCardView root;

            /// <summary>
            /// Each call builds a new view tree, so rows never share controls or bindings.
            /// </summary>
            internal object LoadDataTemplate() => CreateAccumulatedPointView();
        }

        /// <summary>
        /// Builds one points row in code: a SwipeView whose content is a three-column card (logo,
        /// provider name, point count), with action items on both sides. Bindings without a source
        /// resolve against the item's own BindingContext.
        /// </summary>
        static View CreateAccumulatedPointView()
        {
            // Reveal mode keeps the items still while the card slides aside to uncover them; the
            // left side lists redeem, map and ranking in that order.
            var leftItems = new SwipeItems { Mode = SwipeMode.Reveal };
            leftItems.Add(CreateSwipeItem("RedeemPointsCommand", "IsPointsRedeemEnable", "PointsRedeemBackgroundColor",
                "ObraLor.Resources.Images.PointsRedeem.png", AppResources.VirtualCardPointsRedeemLabel));
            leftItems.Add(CreateSwipeItem("SeeMapCommand", "IsMapEnable", "MapBackgroundColor",
                "ObraLor.Resources.Images.Map.png", AppResources.VirtualCardMapLabel));
            leftItems.Add(CreateSwipeItem("SeePointsRankingCommand", "IsPointsRankingEnable", "PointsRankingBackgroundColor",
                "ObraLor.Resources.Images.PointsRanking.png", AppResources.VirtualCardPointsRankingLabel));

            var rightItems = new SwipeItems { Mode = SwipeMode.Reveal };
            // Passing null as the visibility path skips the IsVisible binding, so the remove item
            // appears on every row while the other actions depend on the row's flags.
            rightItems.Add(CreateSwipeItem("RemovePointsProviderCommand", null, "PointsRemoveBackgroundColor",
                "ObraLor.Resources.Images.PointsRemove.png", AppResources.VirtualCardPointsRemoveLabel));
            rightItems.Add(CreateSwipeItem("SeePointsHistoryCommand", "IsPointsHistoryEnable", "PointsHistoryBackgroundColor",
                "ObraLor.Resources.Images.PointsHistory.png", AppResources.VirtualCardPointsHistoryLabel));

            var tapGesture = new TapGestureRecognizer();
            // The command comes from the view model, and the parameter "." is the row item itself,
            // so one shared command can tell which provider was tapped.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, CreateViewModelBinding("OpenVirtualCardPointsProviderInfoCommand"));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var image = new CachedImage();
            image.SetBinding(CachedImage.AspectProperty, new Binding("ImageAspect"));
            image.SetBinding(CachedImage.SourceProperty, new Binding("Image"));

            // The logo box is 55 units square on phones and 65 on tablets, and clipping to bounds
            // with radius 10 gives the image rounded corners.
            var imageFrame = new Frame
            {
                Content = image,
                Padding = 0,
                BorderColor = Color.Transparent,
                CornerRadius = 10,
                HeightRequest = new OnIdiom<double> { Phone = 55, Tablet = 65 },
                WidthRequest = new OnIdiom<double> { Phone = 55, Tablet = 65 },
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsClippedToBounds = true
            };
            Grid.SetColumn(imageFrame, 0);
            // The indexer throws if the IsNullOrEmpty key is missing, and the cast fails if that
            // resource is not an IValueConverter.
            imageFrame.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Image", converter: (IValueConverter)Application.Current.Resources["IsNullOrEmpty"], converterParameter: "True"));

            var providerLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 },
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(providerLabel, 1);
            providerLabel.SetBinding(Label.TextProperty, new Binding("Provider"));

            var countLabel = new Label
            {
                Margin = new Thickness(10, 0),
                FontSize = new OnIdiom<double> { Phone = 18, Tablet = 20 },
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(countLabel, 2);
            countLabel.SetBinding(Label.TextProperty, new Binding("Count"));

            // Auto columns size to the logo and the count, and the Star column gives the provider
            // name all remaining width, so long names shrink that column instead of pushing the
            // count off the card.
            var cardFrame = new Frame
            {
                Padding = 10,
                CornerRadius = 10,
                HasShadow = false,
                Content = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = GridLength.Auto},
                        new ColumnDefinition{Width = GridLength.Star},
                        new ColumnDefinition{Width = GridLength.Auto}
                    },
                    Children =
                    {
                        imageFrame,
                        providerLabel,
                        countLabel
                    }
                }
            };
            // The tap recognizer is attached to the card frame, so the tap area is the card
            // content.
            cardFrame.GestureRecognizers.Add(tapGesture);

            SwipeView swipe = new SwipeView
            {
                LeftItems = leftItems,
                RightItems = rightItems,
                Content = cardFrame
            };
            return swipe;
        }

        /// <summary>
        /// Builds one action whose look is fixed at creation from resources, while its command and
        /// visibility are bound; the color casts throw if a key is missing or not a Color.
        /// </summary>
        static SwipeItemView CreateSwipeItem(string commandPath, string isVisiblePath, string backgroundColorKey, string iconResource, string text)
        {
            var swipeItem = new SwipeItemView
            {
                Content = new AccumulatedPointsSwipeItemView
                {
                    BackgroundColor = (Color)Application.Current.Resources[backgroundColorKey],
                    Icon = GetImageResource(iconResource),
                    Text = text,
                    TextColor = (Color)Application.Current.Resources["WhiteColor"]
                }
            };
            swipeItem.SetBinding(SwipeItemView.CommandProperty, CreateViewModelBinding(commandPath));
            // The row item becomes the command parameter, matching the tap gesture, so every
            // action receives the same object.
            swipeItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));
            // Visibility is bound only when a path is given; otherwise the item keeps its default
            // IsVisible.
            if (isVisiblePath != null)
                swipeItem.SetBinding(VisualElement.IsVisibleProperty, new Binding(isVisiblePath));
            return swipeItem;
        }

        static Binding CreateViewModelBinding(string path)
        {
            // FindAncestorBindingContext walks up from the element to the first ancestor whose
            // BindingContext is a VirtualCardViewModel, so commands resolve on the list's view
            // model rather than on the row item.
            return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(VirtualCardViewModel)));
        }

        static ImageSource GetImageResource(string resource)
        {
            // The extension is invoked directly with no service provider, outside XAML parsing,
            // and its result is cast to ImageSource.
            IMarkupExtension extension = new ImageResourceExtension { Source = resource };
            return (ImageSource)extension.ProvideValue(null);
        }
    }
}
