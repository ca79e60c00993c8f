using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CallaRen.Helper;
using CallaRen.WOS;
using CallaRen.WOS.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCloud.Client.IOT;

namespace CallaRen.Services
{
    /// <summary>
    /// Talks to the WOS server at http://{IP}/ over plain HTTP; the trackers ask through Get,
    /// GetStream and PostJson. Connect opens the push channel, a WebSocket at ws://{IP}/ws, whose
    /// messages raise the data events.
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

        private const string PushPath = "ws";
        private ClientWebSocket socket;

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

        /// <summary>
        /// Connected once the push channel is open; a failure to open it gives EventWOSError, and
        /// its end gives Disconnected. In demo mode nothing is opened.
        /// </summary>
        public void Connect()
        {
            if (DemoMode) SetState(WOSServerState.Connected);
            else _ = Listen(socket = new ClientWebSocket());
        }

        /// <summary>
        /// The Disconnected state makes the profile tracker drop its cached profiles. The channel
        /// closed here raises nothing more.
        /// </summary>
        public void Close()
        {
            var closed = socket;
            socket = null;
            closed?.Abort();
            SetState(WOSServerState.Disconnected);
        }

        private async Task Listen(ClientWebSocket ws)
        {
            using (ws)
            {
                try
                {
                    await ws.ConnectAsync(new Uri($"ws://{IP}/{PushPath}"), CancellationToken.None);
                    if (socket == ws) SetState(WOSServerState.Connected);
                    var buffer = new byte[8192];
                    using var message = new MemoryStream();
                    while (true)
                    {
                        var result = await ws.ReceiveAsync(buffer, CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close) break;
                        message.Write(buffer, 0, result.Count);
                        if (!result.EndOfMessage) continue;
                        if (socket == ws) Receive(Encoding.UTF8.GetString(message.ToArray()));
                        message.SetLength(0);
                    }
                }
                catch (Exception e)
                {
                    if (socket == ws) EventWOSError?.Invoke(e.Message);
                }
            }
            if (socket == ws) SetState(WOSServerState.Disconnected);
        }

        /// <summary>
        /// A message is one JSON object whose one key names its kind; option, endstop and params
        /// are read from the whole message, the others from the key's value.
        /// </summary>
        private void Receive(string text)
        {
            try
            {
                var message = JObject.Parse(text);
                var kind = message.Properties().Single();
                switch (kind.Name)
                {
                    case "option": EventWOSOptionDataReceived?.Invoke(new WOSOptionData(message)); break;
                    case "endstop": EventWOSEndstopDataReceived?.Invoke(new WOSEndstopData(message)); break;
                    case "params": EventWOSParamsDataReceived?.Invoke(new WOSParamsData(message)); break;
                    case "update": EventWOSUpdateStatusReceived?.Invoke(kind.Value.ToObject<WOSUpdatStatusData>()); break;
                    case "log_summary": EventWOSLogSummaryReceived?.Invoke(kind.Value.ToObject<WOSLogSummaryData>()); break;
                    case "log_boot": EventWOSLogBootReceived?.Invoke(new WOSLogBootData((JObject)kind.Value)); break;
                    case "log_print": EventWOSLogPrintReceived?.Invoke(new WOSLogPrintData((JObject)kind.Value)); break;
                    case "log_error": EventWOSLogErrorReceived?.Invoke(new WOSLogErrorData((JObject)kind.Value)); break;
                    default: EventWOSError?.Invoke("Unknown WOS message: " + kind.Name); break;
                }
            }
            catch (Exception e)
            {
                EventWOSError?.Invoke(e.Message);
            }
        }

        private void SetState(WOSServerState state)
        {
            ServerState = state;
            EventWOSStateChanged?.Invoke(state);
        }

        public async Task GetVersion(CancellationToken cancelToken)
        {
            Version = await versionTracker.GetVersion(cancelToken);
        }

        /// <summary>
        /// Takes the machine name from the active profile once the profiles have been read.
        /// </summary>
        public void UpdateBrandInfo()
        {
            if (!string.IsNullOrEmpty(profileTracker.ActiveProfile?.Name))
                MachineName = profileTracker.ActiveProfile.Name;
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
        /// Posts data as JSON and returns the reply body. A WebException (an HTTP error status, no
        /// connection or a malformed address) is let through for the caller to read the status.
        /// </summary>
        public async Task<string> PostJson(string location, JObject data)
        {
            if (DemoMode) return "";
            using var client = new TimeoutWebClient() { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            try { return await client.UploadStringTaskAsync(Url(location), data.ToString(Formatting.None)); }
            catch (UriFormatException e) { throw new WebException(e.Message, e); }
        }
    }
}
