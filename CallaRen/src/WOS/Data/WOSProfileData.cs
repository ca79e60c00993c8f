/*
 * Builds a printer profile object from one JSON token using Newtonsoft.Json. Flat keys are read
 * directly, and a missing string key becomes an empty string. The nested "axes", "extruder" and
 * "volume" sections are parsed inside a single try block. Axes become a dictionary keyed by
 * property name, while extruder and volume are re-serialized to text and deserialized into
 * structs. Any exception there is swallowed, so a profile may come back only partly filled.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CallaRen.WOS.Data
{
    public struct WOSAxesData
    {
        public int Speed { get; set; }
        public bool Inverted { get; set; }

    }

    public struct WOSExtruderData
    {
        public int Count { get; set; }
        public float NozzleDiameter { get; set; }
    }

    public struct WOSVolumeData
    {
        public string FormFactor { get; set; }
        public string Orgin { get; set; }
        public int Width { get; set; }
        public int Depth { get; set; }
        public int Height { get; set; }
    }

    public class WOSProfileData
    {
        public WOSProfileData(JToken data)
        {
            // A null token returns before any assignment, so the string properties stay null and
            // Axes stays null rather than empty.
            if (data == null) return;

            Id = data.Value<string>("id") ?? "";
            Name = data.Value<string>("name") ?? "";
            Color = data.Value<string>("color") ?? "";
            Model = data.Value<string>("model") ?? "";
            Isdefault = data.Value<bool>("default");
            Iscurrent = data.Value<bool>("current");
            Resource = data.Value<string>("resource") ?? "";

            HeatedBed = data.Value<bool>("heatedBed");
            HeatedChamber = data.Value<bool>("heatedChamber");

            // All three sections share one try block, so an exception while parsing axes also
            // leaves Extruder and Volume at their zero-valued struct defaults.
            try
            {
                // Axes is created before anything in the block can throw, so it is non-null
                // whenever the constructor reaches this point.
                Axes = new Dictionary<String, WOSAxesData>();
                if (data.Value<JToken>("axes") != null)
                {
                    foreach (var jvalk in data.Value<JToken>("axes"))
                    {
                        // Each child is cast to JProperty, so "axes" must be a JSON object. An
                        // array there throws and ends the whole block.
                        JProperty jval = (JProperty)jvalk;
                        if (jval.Name != "")
                        {
                            this.Axes.Add(jval.Name, JsonConvert.DeserializeObject<WOSAxesData>(jval.Value.ToString()));
                        }
                    }
                }

                var extdata = data.Value<JToken>("extruder");
                if(extdata != null) Extruder = JsonConvert.DeserializeObject<WOSExtruderData>(extdata.ToString());
                var voldata = data.Value<JToken>("volume");
                if(voldata != null) Volume = JsonConvert.DeserializeObject<WOSVolumeData>(voldata.ToString());
            }
            catch (Exception)
            {
            }            
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string Model { get; set; }
        public bool Isdefault { get; set; }
        public bool Iscurrent { get; set; }
        public string Resource {  get; set; }
        public WOSVolumeData Volume { get; set; }
        public bool HeatedBed { get; set; }
        public bool HeatedChamber { get; set;}
        public Dictionary<string, WOSAxesData> Axes { get; set; }
        public WOSExtruderData Extruder { get; set; }
    }
}
