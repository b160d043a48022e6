/*
 * Builds one list item's visual tree in code: a two-row, two-column grid with a rounded thumbnail
 * spanning both rows, a bold name on the top row and an italic summary below. Each view binds to
 * the item's Image, ImageAspect, Name and Summary, and a "Selected" visual state changes the grid
 * background. Colors and converters come from FindResource, which checks the elements in
 * parentValues before the application's resources, so parentValues is only consulted if it is set
 * before LoadDataTemplate runs. Sizes come from IdiomValue, which picks by device idiom.
 */
using System.Collections.Generic;
using ObraLor.ViewModels;
using ObraLor.Views.Base;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ObraLor.Views
{
    public partial class MapView : SynoRioBaseView<MapViewModel>
    {
        private sealed partial class WastePickupManagerTemplate
        {
            /// <summary>
            /// Elements searched by FindResource in array order, where the first match wins; when
            /// null, only application resources are searched.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var rootGrid = new Grid
                {
                    Padding = new Thickness(15.0)
                };
                // Row 0 takes the leftover height for the name and row 1 fits the summary; column
                // 0 fits the thumbnail and column 1 fills the remaining width.
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // VisualStateManager switches to states by these names; "Normal" has no setters,
                // so leaving "Selected" restores the default background.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                var normalState = new VisualState { Name = "Normal" };
                commonStates.States.Add(normalState);
                var selectedState = new VisualState { Name = "Selected" };
                selectedState.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = FindResource("AccentBackgroundColor")
                });
                commonStates.States.Add(selectedState);
                var visualStateGroups = new VisualStateGroupList();
                visualStateGroups.Add(commonStates);
                VisualStateManager.SetVisualStateGroups(rootGrid, visualStateGroups);

                var imageFrame = new Frame
                {
                    Padding = new Thickness(0.0),
                    BorderColor = Color.Transparent,
                    CornerRadius = 10f,
                    HasShadow = false,
                    HeightRequest = IdiomValue(55.0, 65.0),
                    HorizontalOptions = LayoutOptions.Center,
                    IsClippedToBounds = true,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = IdiomValue(55.0, 65.0)
                };
                // Spanning both rows keeps the thumbnail level with both labels.
                Grid.SetRowSpan(imageFrame, 2);
                Grid.SetColumn(imageFrame, 0);
                // Visibility follows Image through the converter stored under "IsNullOrEmpty" with
                // parameter "True"; if that key is missing, FindResource throws and no item is
                // built.
                imageFrame.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Image", converter: (IValueConverter)FindResource("IsNullOrEmpty"), converterParameter: "True"));

                var image = new CachedImage();
                image.SetBinding(CachedImage.AspectProperty, new Binding("ImageAspect"));
                image.SetBinding(CachedImage.SourceProperty, new Binding("Image"));
                imageFrame.Content = image;
                rootGrid.Children.Add(imageFrame);

                var nameLabel = new Label
                {
                    Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = IdiomValue(16.0, 18.0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneWay));
                rootGrid.Children.Add(nameLabel);

                var summaryLabel = new Label
                {
                    Margin = new Thickness(10.0, 0.0, 0.0, 5.0),
                    FontAttributes = FontAttributes.Italic,
                    FontSize = IdiomValue(16.0, 18.0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(summaryLabel, 1);
                Grid.SetColumn(summaryLabel, 1);
                // Same converter and parameter as the thumbnail, driven by Summary instead.
                summaryLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Summary", converter: (IValueConverter)FindResource("IsNullOrEmpty"), converterParameter: "True"));
                summaryLabel.SetBinding(Label.TextProperty, new Binding("Summary", BindingMode.OneWay));
                rootGrid.Children.Add(summaryLabel);

                return rootGrid;
            }

            /// <summary>
            /// Returns the phone value on phones and the tablet value on tablets, so a tablet gets
            /// a 65 by 65 thumbnail and size-18 text. Any other idiom gets -1.0, the default of
            /// these size properties, which leaves sizing to the platform.
            /// </summary>
            private static double IdiomValue(double phone, double tablet)
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        return phone;
                    case TargetIdiom.Tablet:
                        return tablet;
                    default:
                        return -1.0;
                }
            }

            /// <summary>
            /// Returns the first value found for the key, skipping entries that are not
            /// VisualElements or have no resources. It throws KeyNotFoundException when neither the
            /// parents nor the application define the key.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                // Checked only after every parent has missed, so a parent's resource overrides an
                // application resource with the same key.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                throw new KeyNotFoundException(key);
            }
        }
    }
}
