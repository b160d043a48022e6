/*
 * Maps a waste pickup operator record from JSON. Newtonsoft assigns through the setters, so Name,
 * Address, Description, Summary and Tags hold the result of LocalizationHelper.GetLocalizedText
 * once the object is loaded, not the raw JSON text. Serializing the object again writes that
 * resolved text. Setting Description also records two flags and setting Tags rebuilds a tag set.
 * The remaining members carry coordinates, contact and image data, service points, admitted waste
 * type ids, feature flags and linked config ids.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RenraLin.Helpers;

namespace ObraLor.Models
{
    /// <summary>
    /// A waste pickup operator tied to a synorio. Text setters keep only the localized text.
    /// </summary>
    public class WastePickupManager
    {
        private string _name = null;
        private string _address = null;
        /// <summary>
        /// Set only by the Description setter through the out parameters of GetLocalizedText; both
        /// stay false until Description is assigned.
        /// </summary>
        private bool _descriptionIsLocalizedText = false;
        private bool _descriptionHasLocalizedText = false;
        private string _description = null;
        private string _summary = null;
        private string _tags = null;

        [NonSerialized] // DO NOT SERIALIZE!
        private HashSet<string> _tagList = null;

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "synorioid")]
        public string SynoRioId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = RenraLin.Helpers.LocalizationHelper.GetLocalizedText(value);
            }
        }

        [JsonProperty(PropertyName = "address")]
        public string Address
        {
            get
            {
                return this._address;
            }
            set
            {
                this._address = RenraLin.Helpers.LocalizationHelper.GetLocalizedText(value);
            }
        }

        [JsonProperty(PropertyName = "latitude")]
        public double Latitude { get; set; }

        [JsonProperty(PropertyName = "longitude")]
        public double Longitude { get; set; }

        [JsonProperty(PropertyName = "phonenumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        /// <summary>
        /// Read-only, with no setter, so the flag changes only when Description is assigned.
        /// </summary>
        public bool DescriptionIsLocalizedText
        {
            get
            {
                return this._descriptionIsLocalizedText;
            }
        }

        public bool DescriptionHasLocalizedText
        {
            get
            {
                return this._descriptionHasLocalizedText;
            }
        }

        [JsonProperty(PropertyName = "description")]
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                // One call stores the text and refreshes both flags together, keeping them
                // consistent with the stored description.
                this._description = RenraLin.Helpers.LocalizationHelper.GetLocalizedText(value, out this._descriptionIsLocalizedText, out this._descriptionHasLocalizedText);
            }
        }

        [JsonProperty(PropertyName = "summary")]
        public string Summary
        {
            get
            {
                return this._summary;
            }
            set
            {
                this._summary = RenraLin.Helpers.LocalizationHelper.GetLocalizedText(value);
            }
        }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }

        [JsonProperty(PropertyName = "imageaspect")]
        public string ImageAspect { get; set; }

        [JsonProperty(PropertyName = "imagelink")]
        public string ImageLink { get; set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }

        /// <summary>
        /// Null when the JSON omits the key.
        /// </summary>
        [JsonProperty(PropertyName = "servicepoints")]
        public List<ServicePoint> ServicePoints { get; set; }

        /// <summary>
        /// A set, so duplicate ids in the JSON collapse into one entry.
        /// </summary>
        [JsonProperty(PropertyName = "admittedwastetypeids")]
        public HashSet<string> AdmittedWasteTypeIds { get; set; }

        [JsonProperty(PropertyName = "socialmediaaccount")]
        public string SocialMediaAccount { get; set; }

        [JsonProperty(PropertyName = "co2enabled")]
        public bool? CO2Enabled { get; set; }

        [JsonProperty(PropertyName = "imageviewerenabled")]
        public bool? ImageViewerEnabled { get; set; }

        [JsonProperty(PropertyName = "incidentalertid")]
        public string IncidentAlertId { get; set; }

        [JsonProperty(PropertyName = "verificationsystemid")]
        public string VerificationSystemId { get; set; }

        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        [JsonProperty(PropertyName = "tags")]
        public string Tags
        {
            get
            {
                return this._tags;
            }
            set
            {
                this._tags = RenraLin.Helpers.LocalizationHelper.GetLocalizedText(value);

                // Splits on commas and drops empty pieces without trimming. For example, "a,,b,a"
                // gives {"a", "b"} and "a, b" gives {"a", " b"}, while a null result gives an
                // empty set.
                this._tagList = new HashSet<string>(_tags?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? Enumerable.Empty<string>());
            }
        }

        /// <summary>
        /// Null until Tags is assigned at least once.
        /// </summary>
        public HashSet<string> TagList
        {
            get
            {
                return this._tagList;
            }
        }

        public object GetLogItem()
        {
            // Exposes only the id, unlike the synorio log item, which also carries type, label and
            // coordinates.
            return new { id = this.Id };
        }
    }
}
