using RenraLin.Banner.Control;
using RenraLin.ViewModels;
using RenraLin.Views;
using Xamarin.Forms;
using ObraLor.Abstractions.Views;
using RenraLin.Helpers;
using RenraLin.Translations;
using ObraLor.Resources;
using ObraLor.Services;
using ObraLor.Abstractions.Services;

namespace ObraLor.Views.Base
{
    /// <summary>
    /// Class to a The <see cref="SynoRioBaseView"/> maintaining the common methods and events handling
    /// </summary>
    public class SynoRioBaseView<TViewModel> : BaseView<TViewModel>, ISynoRioBaseView where TViewModel : BaseViewModel, new()
    {
        #region Properties

        /// <summary>
        /// Dependency property for the BannerProperty.
        /// </summary>
        public static readonly BindableProperty SynoRioBannerProperty =
            BindableProperty.Create(nameof(SynoRioBanner), typeof(Banner), typeof(SynoRioBaseView<TViewModel>));

        /// <summary>
        /// Gets or sets the banner.
        /// Here Banner property can be access by Decendant class of SynoRioBaseView<TViewModel>
        /// </summary>
        public Banner SynoRioBanner
        {
            get => (Banner)GetValue(SynoRioBannerProperty);
            set => SetValue(SynoRioBannerProperty, value);
        }

        /// <summary>
        /// Logging service property to access logging
        /// </summary>
        protected ILoggingService _loggingService;

        #endregion

        #region Constructors

        public SynoRioBaseView(ILoggingService loggingService = null) : base(DIService.Instance.Get<RenraLin.Logging.Abstractions.ILoggingService>())
        {
            // An injected logger wins; with null, the one registered in DIService is used. The
            // base receives a separate Core logging service.
            _loggingService = loggingService ?? DIService.Instance.Get<ILoggingService>();
            // Every page gets the shared SynoRio visual template.
            ControlTemplate = SynoRioResources.SynoRioTemplate;
        }

        #endregion

        protected override void OnAppearing()
        {
            // SynoRioResources.Banner is one shared instance, so the page currently holding it
            // is found through the banner itself before it is claimed here.
            var parentPage = Helper.GetParentPage(SynoRioResources.Banner) as ISynoRioBaseView;
            //Set the parent banner to null
            if (parentPage != null)
            {
                // The previous owner drops its reference first, so that only one page ever points
                // at the shared banner.
                parentPage.SynoRioBanner = null;
            }
            // Assigned before base.OnAppearing so the banner is in place before the base appearing
            // logic runs.
            SynoRioBanner = SynoRioResources.Banner;
            base.OnAppearing();
        }
    }
}
