/*
 * JSON-bound settings for the CO2 calculator. A config holds an optional disable flag and a list
 * of groups. Each group carries an id, display data, a waste type id and its calculator items, and
 * its name falls back to localized text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class CO2CalculatorConfig
    {
        /// <summary>
        /// Nullable, so a key missing from the JSON stays null and can be told apart from an
        /// explicit false.
        /// </summary>
        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        [JsonProperty(PropertyName = "co2calculatorgroups")]
        public List<CO2CalculatorGroup> CO2CalculatorGroups { get; set; }
    }

    public class CO2CalculatorGroup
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
                // An explicitly set name wins. While the backing field is null, the name is
                // resolved from LocalizedNames on every read, so assigning null restores that
                // fallback.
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

        [JsonProperty(PropertyName = "wastetypeid")]
        public string WasteTypeId { get; set; }

        [JsonProperty(PropertyName = "co2calculatoritems")]
        public ICollection<CO2CalculatorItem> CO2CalculatorItems { get; set; }
    }
}
