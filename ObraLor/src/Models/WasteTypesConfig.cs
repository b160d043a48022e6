/*
 * Holds the list of waste types; without a JsonProperty attribute it binds to the key
 * "WasteTypes".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObraLor.Models
{
    public class WasteTypesConfig
    {
        public List<WasteType> WasteTypes { get; set; }
    }
}
