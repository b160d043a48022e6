#pragma warning disable 1591

using Xamarin.Forms;

namespace ObraLor.Views {
    public partial class MainView : Views.Base.SynoRioBaseView<ViewModels.MainViewModel> {

        private sealed partial class FavItemTemplate {

            /// <summary>
            /// Must be set before LoadDataTemplate runs, because the Tapped subscription below
            /// reads it and throws if it is null.
            /// </summary>
            internal MainView root;

            /// <summary>
            /// Runs once per favourite, so every item gets its own grid, gesture recognizer and
            /// Tapped subscription; the returned grid is that item's view.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                var cityLabel = new Label();
                cityLabel.SetValue(Grid.ColumnProperty, 0);
                cityLabel.SetValue(View.MarginProperty, new Thickness(8));
                cityLabel.FontSize = new OnIdiom<double>
                {
                    Phone = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    Tablet = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };
                cityLabel.SetBinding(Label.TextProperty, new Binding("Item.City"));
                cityLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);

                var tapGesture = new TapGestureRecognizer();
                // The item's BindingContext is the favourite itself, so the command comes from the
                // nearest ancestor whose BindingContext is a MainViewModel.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectFavCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModels.MainViewModel))));
                // The tapped favourite itself is the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The view's handler runs on each tap as well as the bound command.
                tapGesture.Tapped += root.FavCity_Tapped;
                cityLabel.GestureRecognizers.Add(tapGesture);
                grid.Children.Add(cityLabel);

                var deleteButton = new RenraLin.Controls.ToogleImageButton();
                deleteButton.SetValue(Grid.ColumnProperty, 1);
                deleteButton.SetValue(View.MarginProperty, new Thickness(8));
                deleteButton.SetValue(Image.AspectProperty, Aspect.AspectFit);
                deleteButton.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                deleteButton.SetBinding(RenraLin.Controls.ToogleImageButton.CommandProperty, new Binding("DeleteFavCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModels.MainViewModel))));
                deleteButton.SetValue(RenraLin.Controls.ToogleImageButton.DisableToggleProperty, true);
                // Width and height use the same idiom values, so the icon stays square: 20 on
                // phones, 25 on tablets.
                deleteButton.HeightRequest = new OnIdiom<double> { Phone = 20, Tablet = 25 };
                deleteButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                deleteButton.Source = (ImageSource)new RenraLin.Extensions.ImageResourceExtension { Source = "ObraLor.Resources.Images.Delete.png" }.ProvideValue(null);
                deleteButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                deleteButton.WidthRequest = new OnIdiom<double> { Phone = 20, Tablet = 25 };
                grid.Children.Add(deleteButton);
                return grid;
            }
        }
    }
}
#pragma warning restore 1591
