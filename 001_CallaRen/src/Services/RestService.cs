using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CallaRen.Helper;
using CallaRen.WOS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCloud.Client.IOT;

namespace CallaRen.Services
{
    /// <summary>
    /// Talks to the WOS server at http://{IP}/ over plain HTTP; the trackers ask through Get,
    /// GetStream and PostJson. No push channel is opened, so of the events only the state and
    /// error events are raised here.
    /// </summary>
    public class RestService : IRestService
    {
        public event OnStateChangeAction EventWOSStateChanged;
        public event OnWOSErrorAction EventWOSError;
        public event OnOptionDataAction EventWOSOptionDataReceived;
        public event OnEndstopDataAction EventWOSEndstopDataReceived;
        public event OnParamsDataAction EventWOSParamsDataReceived;
        public event OnUpdateStatusDataAction EventWOSUpdateStatusReceived;
        public event OnLogSummaryDataAction EventWOSLogSummaryReceived;
        public event OnLogBootDataAction EventWOSLogBootReceived;
        public event OnLogPrintDataAction EventWOSLogPrintReceived;
        public event OnLogErrorDataAction EventWOSLogErrorReceived;

        public WOSVersionInfo Version { get; set; }
        public string IP { get; set; }
        public string MachineName { get; set; }
        public WOSServerState ServerState { get; set; }

        public WOSVersionTracker versionTracker { get; set; }
        public WOSProfileTracker profileTracker { get; set; }
        public WOSConnectionTracker connectionTracker { get; set; }
        public WOSFileTracker fileTracker { get; set; }
        public WOSJobTracker jobTracker { get; set; }
        public WOSPosTracker posTracker { get; set; }
        public WOSPrinterTracker printerTracker { get; set; }
        public WOSMirrorTracker mirrorTracker { get; set; }
        public WOSDeviceManager deviceManager { get; set; }

        /// <summary>
        /// In demo mode no request is sent: Get and PostJson answer "" and GetStream null, which the
        /// trackers take as "no data".
        /// </summary>
        public bool DemoMode { get; set; }

        public RestService()
        {
            ServerState = WOSServerState.Disconnected;
            versionTracker = new WOSVersionTracker(this);
            profileTracker = new WOSProfileTracker(this);
            connectionTracker = new WOSConnectionTracker(this);
            fileTracker = new WOSFileTracker(this);
            jobTracker = new WOSJobTracker(this);
            posTracker = new WOSPosTracker(this);
            printerTracker = new WOSPrinterTracker(this);
            mirrorTracker = new WOSMirrorTracker(this);
            deviceManager = new WOSDeviceManager();
        }

        public void Connect() => SetState(WOSServerState.Connected);

        /// <summary>
        /// The Disconnected state makes the profile tracker drop its cached profiles.
        /// </summary>
        public void Close() => SetState(WOSServerState.Disconnected);

        private void SetState(WOSServerState state)
        {
            ServerState = state;
            EventWOSStateChanged?.Invoke(state);
        }

        public async Task GetVesrion(CancellationToken cancelToken)
        {
            Version = await versionTracker.GetVersion(cancelToken);
        }

        /// <summary>
        /// Takes the machine name from the active profile once the profiles have been read.
        /// </summary>
        public void UpdateBrandInfo()
        {
            if (!string.IsNullOrEmpty(profileTracker.ActivateProfile?.Name))
                MachineName = profileTracker.ActivateProfile.Name;
        }

        /// <summary>
        /// -1 while no server version has been read, otherwise 0: no minimum version is set yet.
        /// </summary>
        public int CheckMinVersion()
        {
            return Version == null ? -1 : 0;
        }

        private Uri Url(string location) => new Uri($"http://{IP}/{location}");

        /// <summary>
        /// The body as text; on any failure EventWOSError gets the message and the reply is "".
        /// </summary>
        public async Task<string> Get(string location, CancellationToken cancelToken)
        {
            if (DemoMode) return "";
            try
            {
                using var client = new TimeoutWebClient() { Encoding = Encoding.UTF8 };
                using var registration = cancelToken.Register(client.CancelAsync);
                return await client.DownloadStringTaskAsync(Url(location));
            }
            catch (Exception e)
            {
                EventWOSError?.Invoke(e.Message);
                return "";
            }
        }

        /// <summary>
        /// The body as a stream the caller owns; a failure is handled as in Get and gives null.
        /// </summary>
        public async Task<Stream> GetStream(string location, CancellationToken cancelToken)
        {
            if (DemoMode) return null;
            try
            {
                using var client = new TimeoutWebClient();
                using var registration = cancelToken.Register(client.CancelAsync);
                return new MemoryStream(await client.DownloadDataTaskAsync(Url(location)));
            }
            catch (Exception e)
            {
                EventWOSError?.Invoke(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Posts data as JSON and returns the reply body. A WebException (an HTTP error status or
        /// no connection) is let through for the caller to read the status.
        /// </summary>
        public async Task<string> PostJson(string location, JObject data)
        {
            if (DemoMode) return "";
            using var client = new TimeoutWebClient() { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return await client.UploadStringTaskAsync(Url(location), data.ToString(Formatting.None));
        }
    }
}
