/*
 * Banner entry as stored in JSON, converted to and from the BannerItem model. The URL and
 * description properties return a plain value when one was set. Otherwise they fall back to
 * LocalizationHelper.GetLocalizedText on the matching dictionary, so either shape of JSON can fill
 * them. CopyFrom fills this entry from a BannerItem, and ConvertToBannerItem builds a new
 * BannerItem from it. The type travels as a string here and as an enum there. ToString and
 * GetLogItem expose only SysName, Type and Localized.
 */
using System;
using System.Collections.Generic;
using RenraLin.Backend.Azure.Models;
using RenraLin.Banner.Models;
using RenraLin.Helpers;
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class SynoRioBannerItem : Entity
    {
        /// <summary>
        /// Backing fields for the three properties with a localized fallback; null means not set,
        /// which sends the getter to the dictionary.
        /// </summary>
        private string _sourceUrl = null;
        private string _linkUrl = null;
        private string _description = null;

        public SynoRioBannerItem()
        {
        }

        /// <summary>
        /// Delegates to CopyFrom, so every field CopyFrom sets comes from item, while the localized
        /// dictionaries, IsDisable and GeoLocationPoints stay null.
        /// </summary>
        public SynoRioBannerItem(BannerItem item) : this()
        {
            CopyFrom(item);
        }

        [JsonProperty(PropertyName = "sysname")]
        public string SysName { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "sourceurl")]
        public string SourceUrl
        {
            // A non-null set value wins even when LocalizedSourceUrl is present; only a null
            // backing field consults the dictionary, and that lookup runs on every read.
            get => _sourceUrl ?? RenraLin.Helpers.LocalizationHelper.GetLocalizedText(LocalizedSourceUrl);
            set => _sourceUrl = value;
        }

        [JsonProperty(PropertyName = "localizedsourceurl")]
        public Dictionary<string, string> LocalizedSourceUrl { get; set; }

        [JsonProperty(PropertyName = "sourceencoding")]
        public string SourceEnconding { get; set; }

        [JsonProperty(PropertyName = "linkurl")]
        public string LinkUrl
        {
            get => _linkUrl ?? RenraLin.Helpers.LocalizationHelper.GetLocalizedText(LocalizedLinkUrl);
            set => _linkUrl = value;
        }

        [JsonProperty(PropertyName = "localizedlinkurl")] 
        public Dictionary<string,string> LocalizedLinkUrl { get; set; }

        [JsonProperty(PropertyName = "interval")]
        public int Interval { get; set; }

        [JsonProperty(PropertyName = "priority")]
        public int? Priority { get; set; }

        [JsonProperty(PropertyName = "mapdistancefromcenter")]
        public double? MapDistanceFromCenter { get; set; }

        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        [JsonProperty(PropertyName = "disablethumbnail")]
        public bool? DisableThumbnail { get; set; }

        [JsonProperty(PropertyName = "ismaplink")]
        public bool? IsMapLink { get; set; }

        [JsonProperty(PropertyName = "rssdayscached")]
        public double? RSSDaysCached { get; set; }

        [JsonProperty(PropertyName = "isdisplayedcountable")]
        public bool? IsDisplayedCountable { get; set; }

        [JsonProperty(PropertyName = "isfixed")]
        public bool? IsFixed { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description
        {
            get => _description ?? RenraLin.Helpers.LocalizationHelper.GetLocalizedText(LocalizedDescription);
            set => _description = value;
        }

        [JsonProperty(PropertyName = "localizeddescription")]
        public Dictionary<string, string> LocalizedDescription { get; set;}

        [JsonProperty(PropertyName = "localized")]
        public string Localized { get; set; }

        [JsonProperty(PropertyName = "imageheight")]
        public int? ImageHeight { get; set; }

        [JsonProperty(PropertyName = "imagemargin")]
        public string ImageMargin { get; set; }

        [JsonProperty(PropertyName = "imagebackgroundcolor")]
        public string ImageBackgroundColor { get; set; }

        [JsonProperty(PropertyName = "thumbnailbaseurl")]
        public string ThumbnailBaseUrl { get; set; }

        [JsonProperty(PropertyName = "imageaspect")]
        public string ImageAspect { get; set; }

        [JsonProperty(PropertyName = "mapinitiallatlong")]
        public double[] MapInitialLatLong { get; set; }

        [JsonProperty(PropertyName = "mapinitialwastetypeid")]
        public string MapInitialWasteTypeId { get; set; }

        [JsonProperty(PropertyName = "mapinitialfilter")]
        public string MapInitialFilter { get; set; }

        [JsonProperty(PropertyName = "customdataid")]
        public string CustomDataId { get; set; }

        [JsonProperty(PropertyName = "geolocationpoints")]
        public List<GeoLocatedPoint> GeoLocationPoints { get; set; }

        /// <summary>
        /// Reading SourceUrl, LinkUrl and Description here resolves any localized fallback at
        /// conversion time, so the BannerItem receives plain strings; IsDisable, GeoLocationPoints
        /// and the localized dictionaries are not carried over.
        /// </summary>
        public BannerItem ConvertToBannerItem()
        {
            // Enum.TryParse is case-sensitive here: a null Type, or text that matches no member
            // name exactly, falls back to Image below, while a numeric string such as "7" parses
            // even if no member has that value.
            var parsed = Enum.TryParse<BannerItem.BannerItemType>(Type, out var type);

            return new BannerItem()
            {
                Id = SysName,
                Type = parsed ? type : BannerItem.BannerItemType.Image,
                SourceUrl = SourceUrl,
                SourceEncoding = SourceEnconding,
                LinkUrl = LinkUrl,
                Interval = Interval,
                Priority = Priority,
                DaysCached = RSSDaysCached,
                ImageHeight = ImageHeight,
                ImageAspect = ImageAspect,
                ImageMargin = ImageMargin,
                ImageBackgroundColor = ImageBackgroundColor,
                Description = Description,
                Localized = Localized,
                IsDisplayedCountable = IsDisplayedCountable,
                DisableThumbnail = DisableThumbnail,
                ThumbnailBaseUrl = ThumbnailBaseUrl,
                IsMapLink = IsMapLink,
                MapInitialLatLong = MapInitialLatLong,
                MapDistanceFromCenter = MapDistanceFromCenter,
                MapInitialWasteTypeId = MapInitialWasteTypeId,
                CustomDataId = CustomDataId,
                IsFixed = IsFixed,
                MapInitialFilter = MapInitialFilter,
            };
        }

        /// <summary>
        /// Assigns through the property setters, so a null source value leaves the backing field
        /// null and keeps the localized getter fallback active; IsDisable, the dictionaries and
        /// GeoLocationPoints keep their current values.
        /// </summary>
        public void CopyFrom(BannerItem item)
        {
            SysName = item.Id;
            // Stores the enum member name, which ConvertToBannerItem parses back; an undefined
            // numeric enum value is written as its number and parses back the same way.
            Type = item.Type.ToString();
            SourceUrl = item.SourceUrl;
            SourceEnconding = item.SourceEncoding;
            LinkUrl = item.LinkUrl;
            Interval = item.Interval;
            Priority = item.Priority;
            RSSDaysCached = item.DaysCached;
            ImageHeight = item.ImageHeight;
            ImageAspect = item.ImageAspect;
            ImageMargin = item.ImageMargin;
            ImageBackgroundColor = item.ImageBackgroundColor;
            Description = item.Description;
            Localized = item.Localized;
            IsDisplayedCountable = item.IsDisplayedCountable;
            DisableThumbnail = item.DisableThumbnail;
            ThumbnailBaseUrl = item.ThumbnailBaseUrl;
            IsMapLink = item.IsMapLink;
            MapInitialLatLong = item.MapInitialLatLong;
            MapInitialWasteTypeId = item.MapInitialWasteTypeId;
            MapDistanceFromCenter = item.MapDistanceFromCenter;
            CustomDataId = item.CustomDataId;
            IsFixed = item.IsFixed;
            MapInitialFilter = item.MapInitialFilter;
        }

        /// <summary>
        /// Short JSON form built from an anonymous object with the same three fields that
        /// GetLogItem returns.
        /// </summary>
        public override string ToString()
        {
            return new { SysName, Type, Localized }.ToJson();
        }

        /// <summary>
        /// Returns the fields as an anonymous object and leaves serialization to the caller.
        /// </summary>
        public object GetLogItem()
        {
            return new
            {
                SysName,
                Type,
                Localized
            };
        }
    }
}
