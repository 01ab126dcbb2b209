namespace SydeLio
{
    /// <summary>
    /// One user of the user API's results. Json.NET matches the lower-case keys (id, callsign,
    /// fname, city, state, country) to these names regardless of case.
    /// </summary>
    public class WebApiDMR
    {
        public int ID { get; set; }
        public string CallSign { get; set; }
        public string Fname { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
    }
}
