/*
 * Declares the contract for talking to a WOS server: events that report state changes, errors and
 * each kind of incoming device data, methods to query the version, connect and close, and settable
 * properties for address, state and a set of trackers. Implementations raise the events and
 * subscribers only listen. A static Instance property lets callers reach one shared implementation
 * without passing it around.
 */
namespace CallaRen.Services
{
    public interface IRestService
    {
        // WOS服务器状态改变时发生
        public event OnStateChangeAction EventWOSStateChanged;
        // WOS服务器发生错误时发生
        public event OnWOSErrorAction EventWOSError;
        // WOS服务器发送Option普通消息时发生
        public event OnOptionDataAction EventWOSOptionDataReceived;
        // 发送电机状态数据（限位，最大位置）
        public event OnEndstopDataAction EventWOSEndstopDataReceived;
        // 发送电机当前位置数据
        public event OnParamsDataAction EventWOSParamsDataReceived;
        // 升级状态数据
        public event OnUpdateStatusDataAction EventWOSUpdateStatusReceived;
        // 摘要日志
        public event OnLogSummaryDataAction EventWOSLogSummaryReceived;
        // 启动日志
        public event OnLogBootDataAction EventWOSLogBootReceived;
        // 打印日志
        public event OnLogPrintDataAction EventWOSLogPrintReceived;
        // 错误日志
        public event OnLogErrorDataAction EventWOSLogErrorReceived;

        // 获得服务器版本信息
        public Task GetVersion(CancellationToken cancelToken);
        // 兼容HTTP的旧设备
        public Task<string> Get(string location, CancellationToken cancelToken);

        // 获得服务器版本信息
        public CallaRen.WOS.WOSVersionInfo Version { get; set; }
        public string IP { get; set; }
        public string MachineName { get; set; }

        public CallaRen.WOS.WOSServerState ServerState { get; set; }

        public CallaRen.WOS.WOSVersionTracker versionTracker { get; set; }
        public CallaRen.WOS.WOSProfileTracker profileTracker { get; set; }
        public CallaRen.WOS.WOSConnectionTracker connectionTracker { get; set; }
        public CallaRen.WOS.WOSFileTracker fileTracker { get; set; }
        public CallaRen.WOS.WOSJobTracker jobTracker { get; set; }
        public CallaRen.WOS.WOSPosTracker posTracker { get; set; }
        public CallaRen.WOS.WOSPrinterTracker printerTracker { get; set; }
        public CallaRen.WOS.WOSMirrorTracker mirrorTracker { get; set; }
        public WCloud.Client.IOT.WOSDeviceManager deviceManager { get; set; }

        public void Connect();
        public void Close();

        public bool DemoMode { get; set; }

        public void UpdateBrandInfo();

        // 后续版本兼容检查
        public int CheckMinVersion();

        // 单件实体，用于简易访问
        public static IRestService Instance { get; set; }
    }
}
