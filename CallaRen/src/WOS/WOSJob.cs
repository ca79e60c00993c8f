namespace CallaRen.WOS
{
    // The two halves of WOSInfoAll; nothing reads their contents yet.
    public class WOSJobInfo
    {
    }

    public class WOSJobProgress
    {
    }
}
