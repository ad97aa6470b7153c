/*
 * Holds one device's name, number, area and company, together with two callback URL strings.
 */
namespace Model.CountriesFace
{
    /// <summary>Device row with its project's callback addresses.</summary>
    public class Device
    {
        public string DeviceName { get; set; }
        public string DeviceNumber { get; set; }
        public string DeviceAreaName { get; set; }
        public int CompanyId { get; set; }
        public string CompanyCode { get; set; }
        public string HttpUrl { get; set; }
        public string UnregisteredUrl { get; set; }
    }
}
