/*
 * A map entity deriving from Entity that stores a type, coordinates, contact data, feature flags
 * and the ids of linked incident alert, custom map and verification system configs. Label,
 * Address, Description and Tags do not keep the assigned value: each setter passes it through
 * LocalizationHelper.GetLocalizedText and stores what comes back, which the getter then returns.
 * Setting Tags also rebuilds the tag set. ToString and GetLogItem build the same id, type, label
 * and coordinates shape, one as JSON and one as an object.
 */
using RenraLin.Backend.Azure.Models;
using RenraLin.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObraLor.Models
{
    public class SynoRioItem : Entity
    {
        private string _label = null;
        private string _address = null;
        private string _description = null;
        /// <summary>
        /// Both flags are written only by the Description setter, through the out parameters of
        /// GetLocalizedText, and stay false until Description is first assigned.
        /// </summary>
        private bool _descriptionIsLocalizedText = false;
        private bool _descriptionHasLocalizedText = false;
        private string _tags = null;

        [NonSerialized] // DO NOT SERIALIZE!
        private HashSet<string> _tagList = null;

        public string Type { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Label or Name of the synorio
        /// </summary>
        public string Label
        {
            get
            {
                return this._label;
            }
            set
            {
                this._label = RenraLin.Helpers.LocalizationHelper.GetLocalizedText(value);
            }
        }

        /// <summary>
        /// Address
        /// </summary>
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

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                // The same call returns the stored text and fills both description flags, so the
                // flags always describe the most recently assigned value.
                this._description = RenraLin.Helpers.LocalizationHelper.GetLocalizedText(value, out this._descriptionIsLocalizedText, out this._descriptionHasLocalizedText);
            }
        }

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

        public string Image { get; set; }

        public string Url { get; set; }

        public string PhoneNumber { get; set; }

        public string Email { get; set; }

        public string SocialMediaAccount { get; set; }

        public bool? CO2Disabled { get; set; }

        public bool? CO2Enabled { get; set; }

        public bool? NavigateDisabled { get; set; }

        public string ImageLink { get; set; }

        public bool? ImageViewerEnabled { get; set; }

        public bool? IsDisable { get; set; }

        public string Tags
        {
            get
            {
                return this._tags;
            }
            set
            {
                this._tags = RenraLin.Helpers.LocalizationHelper.GetLocalizedText(value);
                // Splits the stored result on commas and drops empty pieces without trimming, and
                // the set collapses repeats. For example, "glass,,paper,glass, paper" yields
                // {"glass", "paper", " paper"}, while a null result gives an empty set.
                this._tagList = new HashSet<string>(_tags?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? Enumerable.Empty<string>());
            }
        }

        /// <summary>
        /// Null until Tags has been assigned once; after that it is never null.
        /// </summary>
        public HashSet<string> TagList
        {
            get
            {
                return this._tagList;
            }
        }

        public string IncidentAlertId { get; set; }
        public string CustomMapId { get; set; }
        public string VerificationSystemId { get; set; }

        /// <summary>
        /// Returns this Azure Entity item as serialized json
        /// </summary>
        public override string ToString()
        {
            // Serializes an anonymous object holding the base entity id, the type, the label and a
            // coordinates string built from Latitude and Longitude.
            return (new { id = base.Id, type = this.Type, label = this.Label, coordinates = ConvertHelper.ToCoordinatesString(this.Latitude, this.Longitude) }).ToJson();
        }

        public object GetLogItem()
        {
            // Same shape as ToString, but returned unserialized so the caller decides how to
            // format it.
            return new { id = base.Id, type = this.Type, label = this.Label, coordinates = ConvertHelper.ToCoordinatesString(this.Latitude, this.Longitude) };
        }
    }
}
