// Stand-in for the Countly analytics SDK (package Countly, not to be had here): the settings the
// app hands to Init.
using static CountlySDK.CountlyCommon.CountlyBase;

namespace CountlySDK.Entities;

public class CountlyConfig
{
    public string serverUrl;
    public string appKey;
    public string appVersion;
    public Dictionary<ConsentFeatures, bool> givenConsent;
}
