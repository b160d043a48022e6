/*
 * JSON-bound virtual card settings: backend and points assignment endpoints, each with a separate
 * debug variant, plus disable and terms of use flags. It also holds keyed text dictionaries for
 * the info and points assignment screens. Every flag is a nullable bool, so a key missing from the
 * JSON leaves null rather than false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class VirtualCardConfig
    {
        [JsonProperty(PropertyName = "backendendpoint")]
        public string BackendEndpoint { get; set; }

        /// <summary>
        /// Stored alongside BackendEndpoint; this class does not choose between the two.
        /// </summary>
        [JsonProperty(PropertyName = "backendendpointdebug")]
        public string BackendEndpointDebug { get; set; }

        [JsonProperty(PropertyName = "pointsassignmentendpoint")]
        public string PointsAssignmentEndpoint { get; set; }

        [JsonProperty(PropertyName = "pointsassignmentendpointdebug")]
        public string PointsAssignmentEndpointDebug { get; set; }

        [JsonProperty(PropertyName = "isdisable")]
        public bool? IsDisable { get; set; }

        [JsonProperty(PropertyName = "usetermsacceptancerequired")]
        public bool? UseTermsAcceptanceRequired { get; set; }

        [JsonProperty(PropertyName = "usetermsacceptanceurl")]
        public string UseTermsAcceptanceUrl { get; set; }

        /// <summary>
        /// Each info dictionary maps a string key to text, and a dictionary the JSON omits stays
        /// null.
        /// </summary>
        [JsonProperty("infotitle")]
        public Dictionary<string, string> InfoTitle { get; set; }

        [JsonProperty("infobody")]
        public Dictionary<string, string> InfoBody { get; set; }

        [JsonProperty("infolinktext")]
        public Dictionary<string, string> InfoLinkText { get; set; }

        [JsonProperty("infolinkurl")]
        public Dictionary<string, string> InfoLinkUrl { get; set; }

        [JsonProperty(PropertyName = "pointsassignmentisdisable")]
        public bool? PointsAssignmentIsDisable { get; set; }

        /// <summary>
        /// Kept as a raw string; this class neither parses it nor compares it with anything.
        /// </summary>
        [JsonProperty(PropertyName = "pointsassignmentdisableforversion")]
        public string PointsAssignmentDisableForVersion { get; set; }

        [JsonProperty("infopointsassignmenttitle")]
        public Dictionary<string, string> InfoPointsAssignmentTitle { get; set; }

        [JsonProperty("infopointsassignmentbody")]
        public Dictionary<string, string> InfoPointsAssignmentBody { get; set; }

        [JsonProperty("infopointsassignmentlinktext")]
        public Dictionary<string, string> InfoPointsAssignmentLinkText { get; set; }

        [JsonProperty("infopointsassignmentlinkurl")]
        public Dictionary<string, string> InfoPointsAssignmentLinkUrl { get; set; }

        [JsonProperty(PropertyName = "debugmodeon")]
        public bool? DebugModeOn { get; set; }
    }
}
