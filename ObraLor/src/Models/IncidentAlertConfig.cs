/*
 * JSON-bound settings for one incident alert. They cover which channels it uses, the value that
 * invokes it, keyed display actions and prompts, and email subject and body texts. They also state
 * whether a photo, a virtual card login or geolocation is required.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class IncidentAlertConfig
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// All flags here are nullable, so a key absent from the JSON stays null rather than
        /// reading as false.
        /// </summary>
        [JsonProperty(PropertyName = "isemail")]
        public bool? IsEmail { get; set; }

        [JsonProperty(PropertyName = "iswebsite")]
        public bool? IsWebsite { get; set; }

        [JsonProperty(PropertyName = "isbusinessrule")]
        public bool? IsBusinessRule { get; set; }

        [JsonProperty(PropertyName = "invokationvalue")]
        public string InvokationValue { get; set; }

        /// <summary>
        /// Each key maps to a list of action strings; the dictionary itself is null when the JSON
        /// omits it.
        /// </summary>
        [JsonProperty(PropertyName = "displayactions")]
        public Dictionary<string, List<string>> DisplayActions { get; set; }

        [JsonProperty(PropertyName = "displaypromptaction")]
        public Dictionary<string, DisplayPromptAction> DisplayPromptAction { get; set; }

        [JsonProperty(PropertyName = "emailsubject")]
        public Dictionary<string, string> EmailSubject { get; set; }

        [JsonProperty(PropertyName = "emailbody")]
        public Dictionary<string, string> EmailBody { get; set; }

        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        [JsonProperty(PropertyName = "photoneeded")]
        public bool? PhotoNeeded { get; set; }

        [JsonProperty(PropertyName = "virtualcardloginneeded")]
        public bool? VirtualCardLoginNeeded { get; set; }

        [JsonProperty(PropertyName = "geolocationneeded")]
        public bool? GeoLocationNeeded { get; set; }
    }
}
