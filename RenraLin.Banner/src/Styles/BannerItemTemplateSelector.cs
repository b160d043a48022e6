/*
 * Chooses the data template for a banner entry by its Type: image items get the image template,
 * RSS items the RSS template, and any other value gets null. The item is cast directly, so it must
 * be a BannerItem.
 */
using Xamarin.Forms;

using RenraLin.Banner.Models;

namespace RenraLin.Banner.Styles
{
    public class BannerItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RSSDataBannerItemTemplate { get; set; }

        public DataTemplate ImageBannerItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (((BannerItem)item).Type)
            {
                case BannerItem.BannerItemType.Image:
                    return ImageBannerItemTemplate;

                case BannerItem.BannerItemType.RSS:
                    return RSSDataBannerItemTemplate;

                default:
                    return null;
            }
        }
    }
}
