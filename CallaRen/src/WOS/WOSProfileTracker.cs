/*
 * Loads printer profiles from "api/printerprofiles" and caches them, keyed by JSON property name.
 * The constructor subscribes to the connection's state event, and a disconnect clears the cache so
 * the next GetProfiles call requests again. Each parsed profile is assigned in turn to
 * ActiveProfile and its name to Connection.MachineName, so after a load both reflect the last
 * profile in the response. Parse errors are swallowed, keeping any profiles added before the
 * failure.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CallaRen.Services;
using CallaRen.WOS.Data;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CallaRen.WOS
{
    public class WOSProfileTracker : WOSTrackerBase
    {
        public Dictionary<string, WOSProfileData> Profiles { get; set; }
        public bool Hasprofiles { get; set; }

        public WOSProfileData ActiveProfile { get; set; }

        public WOSProfileTracker(RestService con) : base(con)
        {
            Profiles = new Dictionary<string, WOSProfileData>();
            Hasprofiles = false;
            Connection.EventWOSStateChanged += new OnStateChangeAction(Connection_eventWOSStateChanged);
        }

        private void Connection_eventWOSStateChanged(WOSServerState state)
        {
            if (state == WOSServerState.Disconnected)
            {
                Hasprofiles = false;
                Profiles.Clear();
            }
        }

        public async Task GetProfiles(CancellationToken cancelToken)
        {
            // Both conditions must hold for a request. If an exception stopped a load after some
            // profiles were added, Count is non-zero while Hasprofiles is false, and later calls
            // skip the request until a disconnect clears the cache.
            if(Hasprofiles==false && this.Profiles.Count==0)
            {
                string profileInfo = await Connection.Get("api/printerprofiles", cancelToken);

                if (!String.IsNullOrEmpty(profileInfo))
                {

                    try
                    {
                        JObject? data = JsonConvert.DeserializeObject<JObject>(profileInfo);
                        if (data != null)
                        {
                            // Each child is cast to JProperty, so "profiles" must be a JSON
                            // object.
                            foreach (var jvalk in data.Value<JToken>("profiles"))
                            {
                                JProperty jval = (JProperty)jvalk;
                                if (jval.Name != "")
                                {
                                    WOSProfileData profileData = new WOSProfileData(jval.Value);
                                    // Dictionary.Add throws on a repeated name. The catch below
                                    // absorbs that and ends the loop early.
                                    this.Profiles.Add(jval.Name, profileData);

                                    ActiveProfile = profileData;
                                    this.Connection.MachineName = jval.Name;
                                }
                            }
                            // Hasprofiles is set only when at least one profile was stored, so an
                            // empty "profiles" object allows another request on the next call.
                            if (Profiles.Count > 0)
                            {
                                Hasprofiles = true;
                            }
                        }                  
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
