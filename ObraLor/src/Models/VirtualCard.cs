/*
 * Describes the JSON shape of a user's virtual card as read with Newtonsoft.Json. A card carries
 * its user, barcode, an optional disable flag, a list of custom id/value entries, and a map from
 * provider key to Points. Every property maps to the lowercase JSON key set by its attribute, and
 * the types only hold values.
 */
using RenraLin.Backend.Azure.Models;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObraLor.Models
{
    /// <summary>
    /// Backend JSON model for the user's virtual card and points per provider.
    /// </summary>
    public class VirtualCard
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "barcode")]
        public string Barcode { get; set; }

        /// <summary>
        /// Keyed by provider. The key is not checked against Points.Provider.
        /// </summary>
        [JsonProperty(PropertyName = "pointsbyprovider")]
        public Dictionary<string, Points> PointsByProvider { get; set; }

        /// <summary>
        /// Nullable, so a card with no "isdisable" key reads as null rather than false.
        /// </summary>
        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        [JsonProperty(PropertyName = "customdata")]
        public List<VirtualCardCustomData> CustomData { get; set; }
    }

    public class VirtualCardCustomData
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    public class Points
    {
        [JsonProperty(PropertyName = "provider")]
        public string Provider { get; set; }

        /// <summary>
        /// Count and ExpirationCount are plain ints, so an absent key deserializes to 0, while Type
        /// and Expiration stay null instead.
        /// </summary>
        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }

        [JsonProperty(PropertyName = "type")]
        public int? Type { get; set; }

        [JsonProperty(PropertyName = "expiration")]
        public DateTime? Expiration { get; set; }

        [JsonProperty(PropertyName = "expirationcount")]
        public int ExpirationCount { get; set; }
    }

    public class User
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
    }
}
