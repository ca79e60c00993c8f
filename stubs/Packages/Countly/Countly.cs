// Stand-in for the Countly analytics SDK (package Countly, not to be had here): the SDK object the
// app initialises and starts sessions and views on. No network: what it is given is kept in
// CountlyBase's lists, where a test can read it.
using CountlySDK.CountlyCommon;

namespace CountlySDK;

public class Countly : CountlyBase
{
    public static Countly Instance { get; } = new();

    private Countly() { }
}
