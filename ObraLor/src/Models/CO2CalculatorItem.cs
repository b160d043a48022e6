/*
 * A single CO2 calculator entry read from JSON, with an order, a quantity and a per-unit CO2
 * value. Its name comes from LocalizedNames unless set directly, and it can be copied through
 * ICloneable.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class CO2CalculatorItem : ICloneable
    {
        private string _name = null;

        [JsonProperty("localizednames")]
        public Dictionary<string, string> LocalizedNames { get; set; }

        /// <summary>
        /// Localized Name of this given item
        /// </summary>
        public string Name
        {
            get
            {
                // Returns the stored name if one was assigned, else the text resolved from
                // LocalizedNames on each read.
                return this._name ?? RenraLin.Helpers.LocalizationHelper.GetLocalizedText(this.LocalizedNames);
            }
            set
            {
                this._name = value;
            }
        }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }

        /// <summary>
        /// This is normally serialized
        /// </summary>
        [JsonProperty(PropertyName = "quantity")]
        public int Quantity { get; set; }

        /// <summary>
        /// CO2 amount
        /// </summary>
        [JsonProperty(PropertyName = "co2unitequivalent")]
        public double CO2UnitEquivalent { get; set; }

        public object Clone()
        {
            // The copy receives the name as read right now, stored in its own backing field, and
            // gets no LocalizedNames. Its name therefore stays fixed even if the localized lookup
            // would later return something else, while the other fields are value types and copy
            // directly.
            return new CO2CalculatorItem()
            {
                Name = this.Name,
                Quantity = this.Quantity,
                CO2UnitEquivalent = this.CO2UnitEquivalent,
                Order = this.Order

            };
        }
    }
}
