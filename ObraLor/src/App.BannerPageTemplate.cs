using Xamarin.Forms;

namespace ObraLor
{
    public partial class App : Xamarin.Forms.Application
    {
        #region Private methods.

        /// <summary>
        /// Builds the visual tree of a control template: page content fills the space left above a
        /// fixed-height banner strip. The banner is filled from the templated parent's
        /// SynoRioBanner property.
        /// </summary>
        private View CreateBannerPageTemplate()
        {
            var grid = new Grid
            {
                RowSpacing = 0
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The banner row is 95 units high on phones and 120 on tablets; on any other idiom
            // OnIdiom falls back to the default GridLength.
            grid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 95d, Tablet = 120d } });

            var contentPresenter = new ContentPresenter();
            Grid.SetRow(contentPresenter, 0);
            grid.Children.Add(contentPresenter);

            var bannerView = new ContentView();
            Grid.SetRow(bannerView, 1);
            // This cast needs an AccentBackgroundColor entry in the application resources. If the
            // key is missing, the indexer throws; if it holds a non-Color value, the cast throws.
            bannerView.BackgroundColor = (Color)Resources["AccentBackgroundColor"];
            // TemplateBinding resolves against the page using this template, so each page must
            // expose a bindable SynoRioBanner property for the strip to show anything.
            bannerView.SetBinding(ContentView.ContentProperty, new TemplateBinding("SynoRioBanner"));
            grid.Children.Add(bannerView);

            return grid;
        }

        #endregion

    }
}
