/*
 * Sends usage analytics and exception reports to Countly, and mirrors some of them to Serilog. The
 * constructor publishes itself as the static Instance and starts SDK setup without waiting for it.
 * Each Send method builds a fresh segmentation with one or two keys and records the named event
 * with a count of 1. Resume and Pause begin and end Countly sessions. SendExceptionLog fills in
 * the user account on first use and attaches device details to each report.
 */
using CountlySDK;
using CountlySDK.CountlyCommon;
using CountlySDK.CountlyCommon.Entities;
using CountlySDK.Entities;
using Microsoft.Maui.Devices;
using System.Collections.Generic;

namespace CallaRen.Services
{
    public class LogService
    {
        ///<summary>
        ///Countly server URL
        ///</summary>
        public const string serverURL = "https://countly.analytics.example/";

        ///<summary>
        ///Countly appKey
        ///</summary>
        public const string appKey = "YOUR_COUNTLY_APP_KEY";

        /// <summary>
        /// Null until a LogService is constructed; each new construction replaces it.
        /// </summary>
        private static LogService _instance;
        public static LogService Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// The task from InitCountlySDK is not awaited, so construction finishes while SDK setup
        /// may still be running.
        /// </summary>
        public LogService()
        {
            _instance = this;
            // "Unknown" is the marker SendExceptionLog checks before trying to fill in the real
            // account.
            UserAccount = "Unknown";

            InitCountlySDK();
        }

        /// <summary>
        /// 记录当前用户账户，方便出错后进行记录
        /// </summary>
        public string UserAccount { get; set; }
        /// <summary>
        /// Steps run in order: build the config, grant consent, Init, begin a session, and only
        /// then hook the unhandled-exception handler, so exceptions raised before that point are
        /// not routed through it.
        /// </summary>
        async Task InitCountlySDK()
        {
            CountlyBase.IsLoggingEnabled = true;

            // 创建配置
            CountlyConfig countlyConfig = new CountlyConfig();

            // 在CountlyConfig中
            countlyConfig.serverUrl = serverURL;
            countlyConfig.appKey = appKey;

            // 集成尽量简化，直接使用当前应用的版本号
            countlyConfig.appVersion = Microsoft.Maui.ApplicationModel.AppInfo.VersionString;

            // 一次性全开
            var consent = new Dictionary<CountlyBase.ConsentFeatures, bool>();
            // All five consent features are granted up front; each is added once, since
            // Dictionary.Add throws on a repeated key.
            consent.Add(CountlyBase.ConsentFeatures.Crashes, true);
            consent.Add(CountlyBase.ConsentFeatures.Events, true);
            consent.Add(CountlyBase.ConsentFeatures.Location, true);
            consent.Add(CountlyBase.ConsentFeatures.Sessions, true);
            consent.Add(CountlyBase.ConsentFeatures.Users, true);
            countlyConfig.givenConsent = consent;

            // 初始化
            await Countly.Instance.Init(countlyConfig);

            // 记录会话
            await Countly.Instance.SessionBegin();

            // 增加所有异常监视，任何未处理的异常将被记录
            MauiExceptions.UnhandledException += (sender, args) =>
            {
                // Wait blocks the handler thread until the record task completes.
                CountlyBase.RecordException(args.ExceptionObject.ToString()).Wait();
            };
        }

        /// <summary>
        /// Records only the event name, with no segmentation.
        /// </summary>
        public void SendEvent(string eventName)
        {
            CountlyBase.RecordEvent(eventName);
        }

        public void SendPageView(String pageName)
        {
            Countly.Instance.RecordView(pageName);
        }

        public void SendModelView(string modelName)
        {
            // Segmentation key and event name differ per method; for example SendModelView("Cube")
            // records event "Model View" with Model = "Cube" and count 1.
            Segmentation seg = new Segmentation();
            seg.Add("Model", modelName);

            CountlyBase.RecordEvent("Model View", 1, seg);
        }

        public void SendCommunityView(string userName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("User", userName);

            CountlyBase.RecordEvent("Community", 1, seg);
        }

        public void SendWikiView(string deviceName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Device", deviceName);

            CountlyBase.RecordEvent("Wiki", 1, seg);
        }

        public void SendDialogView(string device)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Device", device);

            CountlyBase.RecordEvent("Dialog", 1, seg);
        }

        public void SendUserLogin(string userName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("User", userName);

            CountlyBase.RecordEvent("User Login", 1, seg);
        }

        public void SendUserSignup(string userName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("User", userName);

            CountlyBase.RecordEvent("User Signup", 1, seg);
        }

        public void SendModelPrinting(string modelName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Model", modelName);

            CountlyBase.RecordEvent("Model Printing", 1, seg);

            // Starting here, several Send methods also write the same value to Serilog at
            // Information level; SendStudyPage, SendVideoPlay, SendWhatsappConnect, SendAIGCPrompt
            // and SendUserModeling do not.
            Serilog.Log.Information("Model Printing: {ModelName}", modelName);
        }

        public void SendAIGCPrinting(string aigcName)
        {
            Segmentation seg = new Segmentation();
            // Uses the same "Model" key as SendModelView; the two are told apart by event name.
            seg.Add("Model", aigcName);

            CountlyBase.RecordEvent("AIGC Printing", 1, seg);

            Serilog.Log.Information("AIGC Printing: {AIGCName}", aigcName);
        }

        public void SendCreative(string creativeName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Creative", creativeName);

            CountlyBase.RecordEvent("Creative", 1, seg);

            Serilog.Log.Information("Creative: {CreativeName}", creativeName);
        }

        public void SendUpload(string user, string uploadName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Upload", uploadName);

            CountlyBase.RecordEvent("Upload", 1, seg);

            Serilog.Log.Information("File Upload: {UploadName}", uploadName);
        }

        public void SendStudyPage(string studyPageName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Study Page", studyPageName);

            CountlyBase.RecordEvent("Study Page", 1, seg);
        }

        public void SendVideoPlay(string videoName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Name", videoName);

            CountlyBase.RecordEvent("Video Play", 1, seg);
        }
        public void SendAddDevice(string deviceName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Device", deviceName);

            CountlyBase.RecordEvent("Add Device", 1, seg);

            Serilog.Log.Information("Add Device: {DeviceName}", deviceName);
        }

        public void SendLocalControl(string localControlName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Local Control", localControlName);

            CountlyBase.RecordEvent("Local Control", 1, seg);

            Serilog.Log.Information("Local Control: {LocalControlName}", localControlName);
        }

        public void SendRemoteControl(string remoteControlName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Remote Control", remoteControlName);

            CountlyBase.RecordEvent("Remote Control", 1, seg);

            Serilog.Log.Information("Remote Control: {RemoteControlName}", remoteControlName);
        }
        public void SendWifiConfig(string wifiConfigName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Wifi Config", wifiConfigName);

            CountlyBase.RecordEvent("Wifi Config", 1, seg);
            
            Serilog.Log.Information("Wifi Config: {WifiConfigName}", wifiConfigName);
        }
        public void SendWhatsappConnect(string whatsappConnectName)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Whatsapp", whatsappConnectName);

            CountlyBase.RecordEvent("Whatsapp Connect", 1, seg);
        }

        public void SendMotorUpdateInfo(string oldVer, string newVer)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Old Version", oldVer);
            seg.Add("New Version", newVer);

            CountlyBase.RecordEvent("Motor Update", 1, seg);

            // Logged as old and new version side by side, for example "Motor Update: 1.2 -> 1.3".
            Serilog.Log.Information("Motor Update: {OldVersion} -> {NewVersion}", oldVer, newVer);
        }
        public void SendWifiUpdateInfo(string oldVer, string newVer)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Old Version", oldVer);
            seg.Add("New Version", newVer);

            CountlyBase.RecordEvent("Wifi Update", 1, seg);

            Serilog.Log.Information("Wifi Update: {OldVersion} -> {NewVersion}", oldVer, newVer);
        }

        public void SendAIGCPrompt(string prompt)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Prompt", prompt);

            CountlyBase.RecordEvent("AIGC Prompt", 1, seg);
        }

        public void SendUserModeling(string templatename)
        {
            Segmentation seg = new Segmentation();
            seg.Add("Template", templatename);

            CountlyBase.RecordEvent("User Modeling", 1, seg);
        }

        public void Resume()
        {

            // Does nothing when Countly.Instance is null; the returned task is not awaited.
            Countly.Instance?.SessionBegin();
        }

        public void Pause()
        {
            Countly.Instance?.SessionEnd();
        }


        /// <summary>
        /// 发送异常事件
        /// </summary>
        /// <param name="ex"></param>
        public void SendExceptionLog(string ex)
        {
            // 当前的用户账户\应用程序版本\手机型号\系统版本

            if (UserAccount == "Unknown")
            {
                // The account is read from the current user only while it is still "Unknown" and a
                // user entity exists; after that the stored value is reused until UserAccount is
                // set again.
                if (CallaRen.Data.MemoryStorage.Instance.CurrentUserEntity != null)
                    UserAccount = CallaRen.Data.MemoryStorage.Instance.CurrentUserEntity.Account;
            }

            // Device details go with the report as custom key-value data, each under its own
            // distinct key.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("Account", UserAccount);
            dic.Add("Device Version", DeviceInfo.VersionString);
            dic.Add("Device Model", DeviceInfo.Model);
            dic.Add("Device Manufacturer", DeviceInfo.Manufacturer);
            dic.Add("Device Platform", DeviceInfo.Platform.ToString());
            dic.Add("Device Idiom", DeviceInfo.Idiom.ToString());

            // The message is prefixed with the app version, so an app at version 2.1.0 sends
            // "ExceptionLog(2.1.0): " followed by the text; Wait blocks the caller until the
            // record task completes.
            CountlyBase.RecordException(
                String.Format("ExceptionLog({0}): {1}", Microsoft.Maui.ApplicationModel.AppInfo.VersionString, ex),
                null,
                dic,
                true
            ).Wait();

            // The same text also goes to Serilog at Error level.
            Serilog.Log.Error("{Message}", ex);
        }
    }
}
