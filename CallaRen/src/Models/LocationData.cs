namespace CallaRen.Models
{
    /// <summary>
    /// The public address of the device and the place it was looked up to.
    /// </summary>
    public class LocationData
    {
        public string IPAddress { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
    }
}
