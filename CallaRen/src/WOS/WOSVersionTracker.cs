/*
 * Requests "api/version" and deserializes the reply into WOSVersionInfo through Json.NET's name
 * matching. This matching also accepts keys that differ only in case.
 */
using Newtonsoft.Json;
using CallaRen.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CallaRen.WOS
{
    public class WOSVersionInfo
    {
        public string Api { get; set; }
        public string Server { get; set; }
        public string Server_hardware { get; set; }
        public string Text { get; set; }
        public string Device_version { get; set; }
        public string Device_hardware { get; set; }
    }

    public class WOSVersionTracker : WOSTrackerBase
    {
        public bool HasVersion { get; set; }
        public WOSVersionInfo Version {  get; set; }

        /// <summary>
        /// Subscribes to the connection's state event, as WOSProfileTracker does.
        /// </summary>
        public WOSVersionTracker(RestService con) : base(con)
        {
            HasVersion = false;
            Version = null;
            Connection.EventWOSStateChanged += new OnStateChangeAction(Connection_eventWOSStateChanged);
        }

        private void Connection_eventWOSStateChanged(WOSServerState state)
        {
            if (state == WOSServerState.Disconnected)
            {
            }
        }
        /// <summary>
        /// Unlike the profile tracker, this never caches: each call sends a request. An empty reply
        /// or a parse failure returns whatever Version held before, which is null until a reply is
        /// successfully parsed. HasVersion turns true on the first successful parse, and nothing in
        /// this class sets it back.
        /// </summary>
        public async Task<WOSVersionInfo?> GetVersion(CancellationToken cancelToken)
        {

            string verInfo = await Connection.Get("api/version", cancelToken);

            if (!String.IsNullOrEmpty(verInfo))
            {
                try
                {
                    Version = JsonConvert.DeserializeObject<WOSVersionInfo>(verInfo);
                    if (Version != null) HasVersion = true;
                }
                catch (Exception)
                {
                }
            }
            return Version;
        }
    }
}
