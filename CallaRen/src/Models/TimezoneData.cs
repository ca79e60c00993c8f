using Newtonsoft.Json;

namespace CallaRen.Models
{
    /// <summary>
    /// The bundled timezones.json: timezone names to their UTC offsets in hours.
    /// </summary>
    public class TimezoneData
    {
        public Dictionary<string, float> Timezones { get; set; }

        public static Dictionary<string, float> FromJson(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, float>>(json);
        }
    }
}
