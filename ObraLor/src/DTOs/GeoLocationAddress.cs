/*
 * Plain address holder with country, region, province and city strings.
 */
namespace ObraLor.DTOs
{
    public class GeoLocationAddress
    {
        public string Country { get; set; }
        public string Region { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
    }
}
