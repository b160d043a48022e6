using ObraLor.Resources;
using Xamarin.Forms;

namespace ObraLor.Controls
{
    public class SynoRioControlTemplate : ContentView
    {
        public SynoRioControlTemplate()
        {
        }

        /// <summary>
        /// Throws if the template has no frame named SynoRioBannerFrame.
        /// </summary>
        public void ResetBanner()
        {
            this.FindByName<Frame>("SynoRioBannerFrame").Content = SynoRioResources.Banner;
        }

        /// <summary>
        /// Puts the shared banner back into this page's frame on every layout pass, since another
        /// page may have taken it.
        /// </summary>
        protected override void InvalidateLayout()
        {
            ResetBanner();
            base.InvalidateLayout();
        }
    }
}
