/*
 * Models the banner's items. BannerItem holds one slot's configuration, and its two Load methods
 * attach the data to show onto the same instance and return it. ImageBannerItem carries the parsed
 * image values. RSSDataBannerItem holds one feed entry converted from the RSS parser's schema.
 * Equality goes by Id only, which Banner relies on to find a start item in its sorted list.
 */
using Xamarin.Forms;
using System;
using System.Linq;
using Microsoft.Toolkit.Parsers.Rss;

namespace RenraLin.Banner.Models
{
    public class BannerItem : IEquatable<BannerItem>
    {
        public string Id { get; set; }

        public BannerItemType Type { get; set; }

        public string SourceUrl { get; set; }

        public string SourceEncoding { get; set; }

        public string LinkUrl { get; set; }

        /// <summary>
        /// Seconds the item stays on screen; Banner passes it to TimeSpan.FromSeconds.
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// Higher values are shown first, and null sorts as 0.
        /// </summary>
        public int? Priority { get; set; }
        
        /// <summary>
        /// Cache lifetime for RSS entries in days; null means one day.
        /// </summary>
        public double? DaysCached { get; set; }
    
        public int? ImageHeight { get; set; }

        public string ImageAspect { get; set; }

        public string ImageMargin { get; set; }

        public string ImageBackgroundColor { get; set; }

        public string Description { get; set; }

        public string Localized { get; set; }

        public bool? IsDisplayedCountable { get; set; }
        
        public bool? DisableThumbnail { get; set; }

        public string ThumbnailBaseUrl { get; set; }

        public bool? IsFixed { get; set; }

        public bool? IsMapLink { get; set; }
        
        public double[] MapInitialLatLong { get; set; }

        public double? MapDistanceFromCenter { get; set; }

        public string MapInitialWasteTypeId { get; set; }

        public string MapInitialFilter { get; set; }

        public string CustomDataId { get; set; }

        public ImageBannerItem ImageBannerItem { get; set; }

        public RSSDataBannerItem RSSDataBannerItem { get; set; }
        
        /// <summary>
        /// Replaces any previous entry and overwrites LinkUrl with the entry's link, so a click
        /// opens that entry rather than a configured link.
        /// </summary>
        public BannerItem LoadRSSDataBannerItem(RSSDataBannerItem item)
        {
            RSSDataBannerItem = item;

            LinkUrl = item.FeedUrl;

            return this;
        }
        
        public BannerItem LoadImageBannerItem()
        {
            // Reuses an existing ImageBannerItem and refreshes every field from the string
            // settings on each call.
            ImageBannerItem = ImageBannerItem ?? new ImageBannerItem();
            ImageBannerItem.ImageUrl = SourceUrl;
            // -1 marks an unset height.
            ImageBannerItem.ImageHeight = ImageHeight ?? -1;
            // The name must match an Aspect member exactly, for example "AspectFill". Anything
            // else, including null, gives AspectFit.
            ImageBannerItem.ImageAspect = Enum.TryParse(ImageAspect, out Aspect aspect) ? aspect : Aspect.AspectFit;
            // Uses the Xamarin.Forms thickness syntax: "10" gives 10 on all sides, and "10,5"
            // gives 10 left and right and 5 top and bottom. A blank value gives zero thickness.
            ImageBannerItem.ImageMargin = string.IsNullOrWhiteSpace(ImageMargin) ? default : (Thickness)new ThicknessTypeConverter().ConvertFromInvariantString(ImageMargin);
            // Blank means transparent; otherwise the value is parsed as a hex colour such as
            // "#FF0000".
            ImageBannerItem.ImageBackgroundColor = !string.IsNullOrWhiteSpace(ImageBackgroundColor) ? Color.FromHex(ImageBackgroundColor) : Color.Transparent;

            return this;
        }

        public bool Equals(BannerItem other)
        {
            // Two items whose Ids are both null compare equal.
            return other != null && Id == other.Id;
        }

        public override bool Equals(object obj) => Equals(obj as BannerItem);

        public override int GetHashCode() => Id.GetHashCode();

        public enum BannerItemType
        {
            Image,
            RSS
        }
    }
    
    public class ImageBannerItem
    {
        public string ImageUrl { get; set; }

        public int ImageHeight { get; set; }
        
        public Aspect ImageAspect { get; set; }

        public Thickness ImageMargin { get; set; }

        public Color ImageBackgroundColor { get; set; }
    }

    public class RSSDataBannerItem
    {
        public RSSDataBannerItem()
        {
        }
        
        public RSSDataBannerItem(RssSchema feed, bool isSecured = false, bool disableThumbnail = false, string thumbnailBaseUrl = null)
        {
            LoadFeed(feed, isSecured, disableThumbnail, thumbnailBaseUrl);
        }

        public string Title { get; set; }

        public DateTime PubDate { get; set; }

        public string Guid { get; set; }
    
        public string Author { get; set; }

        public string Thumbnail { get; set; }

        /// <summary>
        /// True only when LoadFeed resolved a thumbnail URL.
        /// </summary>
        public bool ThumbnailVisible => !string.IsNullOrEmpty(Thumbnail);

        public string Description { get; set; }
        
        public string FeedUrl { get; set; }

        public void LoadFeed(RssSchema feed, bool isSecured = false, bool disableThumbnail = false, string thumbnailBaseUrl = null)
        {
            // HTML entities such as &amp; are decoded to plain text for display.
            Title = System.Web.HttpUtility.HtmlDecode(feed.Title);
            PubDate = feed.PublishDate;
            Guid = feed.InternalID;
            Author = feed.Author;
            if (!disableThumbnail && !string.IsNullOrWhiteSpace(feed.ImageUrl))
            {
                if (feed.ImageUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    var thumbnailSchema = feed.ImageUrl.Split(new string[] { "http", "HTTP", "Http" }, StringSplitOptions.RemoveEmptyEntries);
                    var thumbnailUrl = thumbnailSchema?.FirstOrDefault()?.Insert(0, "http");
                    Thumbnail = isSecured && thumbnailUrl?.StartsWith("https") == false ? thumbnailUrl.Replace("http:", "https:") : thumbnailUrl;
                }
                else if (!string.IsNullOrWhiteSpace(thumbnailBaseUrl))
                {
                    var imageUrl = (feed.ImageUrl.StartsWith("/")) ? feed.ImageUrl.Remove(0, 1) : feed.ImageUrl;
                    Thumbnail = thumbnailBaseUrl + "/" + imageUrl;
                }
                else
                {
                    // Without a base URL, a relative path is kept as given.
                    Thumbnail = feed.ImageUrl;
                }
            }
            else
            {
                Thumbnail = null;
            }
            // Falls back to the decoded title when the summary is blank.
            Description = string.IsNullOrWhiteSpace(feed.Summary)
                ? System.Web.HttpUtility.HtmlDecode(feed.Title)
                : System.Web.HttpUtility.HtmlDecode(feed.Summary);

            // Becomes the item's LinkUrl through BannerItem.LoadRSSDataBannerItem.
            FeedUrl = feed.FeedUrl;
        }
    }
}
