/*
 * JSON shape that carries a count and a localized string under the keys count and localized.
 */
using Newtonsoft.Json;
using RenraLin.Backend.Azure.Models;

namespace ObraLor.Models {
	public class SynoRioBannerUpdate {
		[JsonProperty (PropertyName = "count")]
		public int Count { get; set; }

		[JsonProperty (PropertyName = "localized")]
		public string Localized { get; set; }
	}
}
