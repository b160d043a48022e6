/*
 * JSON-bound description of a virtual card points provider and the points assignment catalogue it
 * offers. A provider holds display data and user id input rules. It also has feature switches with
 * URLs for redeeming, ranking, history, terms and a map, plus a list of groups. Each group holds
 * ordered items that pair a quantity with a points value and optional bounds. Group and item names
 * come from LocalizedNames unless set directly.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class VirtualCardPointsProvider
    {
        /// <summary>
        /// Id should be a unique identifier for the provider, e.g. 'EXAMPLE' 
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Description, LinkText and LinkUrl are keyed text dictionaries, each null when omitted
        /// from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public Dictionary<string, string> Description { get; set; }

        [JsonProperty(PropertyName = "linktext")]
        public Dictionary<string, string> LinkText { get; set; }

        [JsonProperty(PropertyName = "linkurl")]
        public Dictionary<string, string> LinkUrl { get; set; }

        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        [JsonProperty(PropertyName = "ishidden")]
        public bool? IsHidden { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }

        /// <summary>
        /// If Image is set, then ImageLinkUrl might be set to redirect to that url by clicking on the image.
        /// If null, then no link is opened on image click.
        /// If no Image is set, then this field is ignored.
        /// </summary>
        [JsonProperty(PropertyName = "imagelinkurl")]
        public string ImageLinkUrl { get; set; }

        [JsonProperty(PropertyName = "imageaspect")]
        public string ImageAspect { get; set; }

        [JsonProperty(PropertyName = "useridrequired")]
        public bool? UserIdRequired { get; set; }

        [JsonProperty(PropertyName = "useridlabel")]
        public string UserIdLabel { get; set; }

        [JsonProperty(PropertyName = "useridplaceholder")]
        public string UserIdPlaceholder { get; set; }

        /// <summary>
        /// Stored as the raw pattern string; nothing in this class compiles or applies it.
        /// </summary>
        [JsonProperty(PropertyName = "useridregex")]
        public string UserIdRegex { get; set; }

        [JsonProperty(PropertyName = "useraddpointsproviderrequired")]
        public bool? UserAddPointsProviderRequired { get; set; }

        /// <summary>
        /// Each feature flag is nullable and paired with the URL that follows it, so a missing key
        /// leaves the flag null, which is distinct from false.
        /// </summary>
        [JsonProperty(PropertyName = "ispointsredeemenable")]
        public bool? IsPointsRedeemEnable { get; set; }

        [JsonProperty(PropertyName = "pointsredeemrequesturl")]
        public string PointsRedeemRequestUrl { get; set; }

        [JsonProperty(PropertyName = "ispointsredeemrequesturlwebsite")]
        public bool? IsPointsRedeemRequestUrlWebsite { get; set; }

        [JsonProperty(PropertyName = "ispointsrankingenable")]
        public bool? IsPointsRankingEnable { get; set; }

        [JsonProperty(PropertyName = "pointsrankingurl")]
        public string PointsRankingUrl { get; set; }

        [JsonProperty(PropertyName = "ispointshistoryenable")]
        public bool? IsPointsHistoryEnable { get; set; }

        [JsonProperty(PropertyName = "pointshistoryurl")]
        public string PointsHistoryUrl { get; set; }

        [JsonProperty(PropertyName = "usetermsacceptancerequired")]
        public bool? UseTermsAcceptanceRequired { get; set; }

        [JsonProperty(PropertyName = "usetermsacceptanceurl")]
        public string UseTermsAcceptanceUrl { get; set; }

        [JsonProperty(PropertyName = "istest")]
        public bool? IsTest { get; set; }

        [JsonProperty(PropertyName = "customdataid")]
        public string CustomDataId { get; set; }

        [JsonProperty(PropertyName = "ismapenable")]
        public bool? IsMapEnable { get; set; }

        /// <summary>
        /// No length is enforced here, so the JSON may supply any number of values or none at all.
        /// </summary>
        [JsonProperty(PropertyName = "mapinitiallatlong")]
        public double[] MapInitialLatLong { get; set; }

        [JsonProperty(PropertyName = "mapinitialwastetypeid")]
        public string MapInitialWasteTypeId { get; set; }

        [JsonProperty(PropertyName = "mapinitialfilter")]
        public string MapInitialFilter { get; set; }

        /// <summary>
        /// Nullable, so a provider can leave the map distance unset.
        /// </summary>
        [JsonProperty(PropertyName = "mapdistancefromcenter")]
        public double? MapDistanceFromCenter { get; set; }

        [JsonProperty(PropertyName = "mapurl")]
        public string MapUrl { get; set; }

        /// <summary>
        /// When true, the card's points and data are passed to the map page.
        /// </summary>
        [JsonProperty(PropertyName = "mapvirtualcarddataenabled")]
        public bool? MapVirtualCardDataEnabled { get; set; }

        [JsonProperty(PropertyName = "pointsassignmentgroups")]
        public List<PointsAssignmentGroup> PointsAssignmentGroups { get; set; }

        /// <summary>
        /// Not nullable, so the value is 0 if the JSON omits it.
        /// </summary>
        [JsonProperty(PropertyName = "versionnumber")]
        public int VersionNumber { get; set; }
    }

    /// <summary>
    /// A named, ordered group of points assignment items, with the same name fallback as the CO2
    /// calculator groups.
    /// </summary>
    public class PointsAssignmentGroup
    {
        private string _name = null;

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty("localizednames")]
        public Dictionary<string, string> LocalizedNames { get; set; }

        /// <summary>
        /// Localized Name of this given item
        /// </summary>
        public string Name
        {
            get
            {
                // Returns the explicitly set name, or else the text resolved from LocalizedNames
                // on each read.
                return this._name ?? RenraLin.Helpers.LocalizationHelper.GetLocalizedText(this.LocalizedNames);
            }
            set
            {
                this._name = value;
            }
        }

        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }

        [JsonProperty(PropertyName = "pointsassignmentitems")]
        public List<PointsAssignmentItem> PointsAssignmentItems { get; set; }
    }

    /// <summary>
    /// One assignable entry: a quantity, its points value, an order and optional quantity bounds.
    /// </summary>
    public class PointsAssignmentItem
    {
        private string _name = null;

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty("localizednames")]
        public Dictionary<string, string> LocalizedNames { get; set; }

        /// <summary>
        /// Localized Name of this given item
        /// </summary>
        public string Name
        {
            get
            {
                // Same fallback: the stored name if assigned, otherwise the text resolved from
                // LocalizedNames.
                return this._name ?? RenraLin.Helpers.LocalizationHelper.GetLocalizedText(this.LocalizedNames);
            }
            set
            {
                this._name = value;
            }
        }

        [JsonProperty(PropertyName = "quantity")]
        public int Quantity { get; set; }

        [JsonProperty(PropertyName = "pointsequivalent")]
        public double PointsEquivalent { get; set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }

        /// <summary>
        /// Both bounds are nullable so either may be absent. The model neither compares them with
        /// each other nor clamps Quantity to them.
        /// </summary>
        [JsonProperty(PropertyName = "minimumquantity")]
        public int? MinimumQuantity { get; set; }

        [JsonProperty(PropertyName = "maximumquantity")]
        public int? MaximumQuantity { get; set; }
    }
}
