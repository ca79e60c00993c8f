// Stand-in for the Countly analytics SDK (package Countly, not to be had here): the event
// segmentation the app fills, and the records the stand-in keeps of what it was given.
namespace CountlySDK.CountlyCommon.Entities;

public class Segmentation
{
    public Dictionary<string, string> Values { get; } = new();

    public void Add(string key, string value) => Values[key] = value;

    public string this[string key] => Values.TryGetValue(key, out var value) ? value : null;
}

public class CountlySession
{
    public DateTime Begin { get; set; }
    public DateTime? End { get; set; }
}

public class CountlyEvent
{
    public string Key { get; set; }
    public int Count { get; set; }
    public Segmentation Segmentation { get; set; }
}

public class CountlyExceptionReport
{
    public string Error { get; set; }
    public string StackTrace { get; set; }
    public Dictionary<string, string> CustomInfo { get; set; }
    public bool Handled { get; set; }
}
