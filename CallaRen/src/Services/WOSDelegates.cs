/*
 * Delegate types for the RestService events; each handler receives the value RestService builds,
 * and an event with no handler is skipped.
 */
using CallaRen.WOS;
using CallaRen.WOS.Data;

namespace CallaRen.Services
{
    // Handlers of the IRestService events, one per kind of message the WOS server sends.
    public delegate void OnStateChangeAction(WOSServerState state);
    /// <summary>
    /// Gets an exception message, or "Unknown WOS message: " followed by the unknown key of a push
    /// message.
    /// </summary>
    public delegate void OnWOSErrorAction(string error);
    public delegate void OnOptionDataAction(WOSOptionData data);
    public delegate void OnEndstopDataAction(WOSEndstopData data);
    public delegate void OnParamsDataAction(WOSParamsData data);
    public delegate void OnUpdateStatusDataAction(WOSUpdatStatusData data);
    public delegate void OnLogSummaryDataAction(WOSLogSummaryData data);
    public delegate void OnLogBootDataAction(WOSLogBootData data);
    public delegate void OnLogPrintDataAction(WOSLogPrintData data);
    public delegate void OnLogErrorDataAction(WOSLogErrorData data);
}
