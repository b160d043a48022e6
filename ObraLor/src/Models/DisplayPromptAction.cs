/*
 * A prompt action read from JSON: a title plus the string value that triggers its display.
 */
using Newtonsoft.Json;

namespace ObraLor.Models
{
    public class DisplayPromptAction
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "displayactiontriggervalue")]
        public string DisplayActionTriggerValue { get; set; }
    }
}
