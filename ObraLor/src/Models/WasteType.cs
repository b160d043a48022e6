/*
 * Describes a waste type whose text fields return an explicitly set value, or, while that is null,
 * resolve through LocalizationHelper from a per-language dictionary on every read. Setting a
 * property fixes its value, and setting it back to null restores the localized lookup. Image and
 * Icon fall back to storage URLs built from Id. Clone copies resolved values of only a few fields,
 * so the copy keeps no dictionaries, info fields or flags.
 */
using RenraLin.Helpers;
using System.Collections.Generic;

namespace ObraLor.Models
{
    public class WasteType
    {
        //Id
        public string Id { get; set; }

        //Name
        public Dictionary<string, string> LocalizedNames { get; set; }
        /// <summary>
        /// A null backing field means "use the localized dictionary"; the same pattern repeats for
        /// every text field below.
        /// </summary>
        private string _name;
        public string Name
        {
            // For example, with _name null and LocalizedNames set, Name returns whatever
            // GetLocalizedText selects from LocalizedNames at the moment of the read.
            get => _name ?? LocalizationHelper.GetLocalizedText(LocalizedNames);
            set => _name = value;
        }

        //Description
        public Dictionary<string, string> LocalizedDescriptions { get; set; }
        private string _description;
        public string Description
        {
            get => _description ?? LocalizationHelper.GetLocalizedText(LocalizedDescriptions);
            set => _description = value;
        }

        //InfoTitle
        public Dictionary<string, string> LocalizedInfoTitle { get; set; }
        private string _infoTitle;
        public string InfoTitle
        {
            get => _infoTitle ?? LocalizationHelper.GetLocalizedText(LocalizedInfoTitle);
            set => _infoTitle = value;
        }

        //InfoBody
        public Dictionary<string, string> LocalizedInfoBody { get; set; }
        private string _infoBody;
        public string InfoBody
        {
            get => _infoBody ?? LocalizationHelper.GetLocalizedText(LocalizedInfoBody);
            set => _infoBody = value;
        }

        //InfoLinkText
        public Dictionary<string, string> LocalizedInfoLinkText { get; set; }
        private string _infoLinkText;
        public string InfoLinkText
        {
            get => _infoLinkText ?? LocalizationHelper.GetLocalizedText(LocalizedInfoLinkText);
            set => _infoLinkText = value;
        }

        //InfoLinkUrl
        public Dictionary<string, string> LocalizedInfoLinkUrl { get; set; }
        private string _infoLinkUrl;
        public string InfoLinkUrl
        {
            get => _infoLinkUrl ?? LocalizationHelper.GetLocalizedText(LocalizedInfoLinkUrl);
            set => _infoLinkUrl = value;
        }

        //InfoImageUrl
        public Dictionary<string, string> LocalizedInfoImageUrl { get; set; }
        private string _infoImageUrl;
        public string InfoImageUrl
        {
            get => _infoImageUrl ?? LocalizationHelper.GetLocalizedText(LocalizedInfoImageUrl);
            set => _infoImageUrl = value;
        }

        //InfoImageLinkUrl
        public Dictionary<string, string> LocalizedInfoImageLinkUrl { get; set; }
        private string _infoImageLinkUrl;
        public string InfoImageLinkUrl
        {
            get => _infoImageLinkUrl ?? LocalizationHelper.GetLocalizedText(LocalizedInfoImageLinkUrl);
            set => _infoImageLinkUrl = value;
        }

        //HasInfo
        public Dictionary<string, bool?> LocalizedHasInfo { get; set; }
        private bool? _hasInfo;
        public bool? HasInfo
        {
            // Because ?? falls back only on null, an explicitly set false is kept and the
            // localized value is not consulted.
            get => _hasInfo ?? LocalizationHelper.GetLocalizedObject<bool?>(LocalizedHasInfo);
            set => _hasInfo = value;
        }

        //Image
        private string _image;
        public string Image
        {
            // The URL is rebuilt from Id on each read until set. A null Id interpolates as an
            // empty string, leaving an empty file-name segment.
            get => _image ?? $"https://firebasestorage.googleapis.com/v0/b/YOUR_STORAGE_BUCKET/o/config%2Fwastetypes%2Fimages%2F{Id}.jpg?alt=media";
            set => _image = value;
        }
        //Icon
        private string _icon;
        public string Icon
        {
            // Same fallback as Image, but under the icons folder and with a .png file name.
            get => _icon ?? $"https://firebasestorage.googleapis.com/v0/b/YOUR_STORAGE_BUCKET/o/config%2Fwastetypes%2Ficons%2F{Id}.png?alt=media";
            set => _icon = value;
        }

        //IsDisable
        public bool? IsDisable { get; set; }
        //IsHidden
        public bool? IsHidden { get; set; }

        /// <summary>
        /// Uses the getters, so the copy receives resolved text and the default Image and Icon URLs
        /// as fixed values; later changes to the clone's Id or localization do not change them.
        /// </summary>
        public WasteType Clone()
        {
            return new WasteType
            {
                Id = Id,
                Name = Name,
                Description = Description,
                Image = Image,
                Icon = Icon
            };
        }
    }
}
