// Stand-in for the Countly analytics SDK (package Countly, not to be had here): the SDK's common
// base with its static recording calls. Nothing is sent; sessions, views, events and crash
// reports are kept in memory, and only after Init and with the matching consent given.
using CountlySDK.CountlyCommon.Entities;
using CountlySDK.Entities;

namespace CountlySDK.CountlyCommon;

public abstract class CountlyBase
{
    public enum ConsentFeatures { Sessions, Events, Location, Crashes, Users }

    public static bool IsLoggingEnabled { get; set; }

    private readonly object gate = new();
    private CountlyConfig config;

    public List<CountlySession> Sessions { get; } = new();
    public List<string> Views { get; } = new();
    public List<CountlyEvent> Events { get; } = new();
    public List<CountlyExceptionReport> Exceptions { get; } = new();

    public CountlySession CurrentSession
    {
        get { lock (gate) return Sessions.LastOrDefault(s => s.End == null); }
    }

    public Task Init(CountlyConfig countlyConfig)
    {
        if (string.IsNullOrEmpty(countlyConfig.serverUrl) || string.IsNullOrEmpty(countlyConfig.appKey))
            throw new ArgumentException("serverUrl and appKey are required");
        config = countlyConfig;
        Trace($"initialised for {config.serverUrl}, app version {config.appVersion}");
        return Task.CompletedTask;
    }

    public Task<bool> SessionBegin()
    {
        lock (gate)
        {
            if (!Allowed(ConsentFeatures.Sessions) || Sessions.Any(s => s.End == null)) return Task.FromResult(false);
            Sessions.Add(new CountlySession { Begin = DateTime.UtcNow });
        }
        Trace("session begun");
        return Task.FromResult(true);
    }

    public Task<bool> SessionEnd()
    {
        lock (gate)
        {
            var open = Sessions.LastOrDefault(s => s.End == null);
            if (open == null) return Task.FromResult(false);
            open.End = DateTime.UtcNow;
        }
        Trace("session ended");
        return Task.FromResult(true);
    }

    public Task<bool> RecordView(string viewName)
    {
        lock (gate)
        {
            if (!Allowed(ConsentFeatures.Events)) return Task.FromResult(false);
            Views.Add(viewName);
        }
        Trace($"view {viewName}");
        return Task.FromResult(true);
    }

    public static Task<bool> RecordEvent(string key) => RecordEvent(key, 1, null);

    public static Task<bool> RecordEvent(string key, int count, Segmentation segmentation)
    {
        var self = Countly.Instance;
        lock (self.gate)
        {
            if (!self.Allowed(ConsentFeatures.Events)) return Task.FromResult(false);
            self.Events.Add(new CountlyEvent { Key = key, Count = count, Segmentation = segmentation });
        }
        Trace($"event {key} x{count}");
        return Task.FromResult(true);
    }

    /// <summary>handled: true for a caught error reported on purpose, false for a crash.</summary>
    public static Task<bool> RecordException(string error, string stackTrace = null,
        Dictionary<string, string> customInfo = null, bool handled = false)
    {
        var self = Countly.Instance;
        lock (self.gate)
        {
            if (!self.Allowed(ConsentFeatures.Crashes)) return Task.FromResult(false);
            self.Exceptions.Add(new CountlyExceptionReport
            {
                Error = error, StackTrace = stackTrace, CustomInfo = customInfo, Handled = handled
            });
        }
        Trace(handled ? "handled exception recorded" : "crash recorded");
        return Task.FromResult(true);
    }

    /// <summary>
    /// Consent is always required here, so with no givenConsent nothing is kept. The SDK checks
    /// consent only when consentRequired is set.
    /// </summary>
    private bool Allowed(ConsentFeatures feature)
        => config != null && config.givenConsent != null
           && config.givenConsent.TryGetValue(feature, out var given) && given;

    private static void Trace(string message)
    {
        if (IsLoggingEnabled) System.Diagnostics.Debug.WriteLine("[Countly] " + message);
    }
}
