using CallaRen.Services;

namespace CallaRen.WOS
{
    // Trackers of the areas that hold no state yet; RestService creates one of each.
    public class WOSConnectionTracker(RestService con) : WOSTrackerBase(con);

    public class WOSFileTracker(RestService con) : WOSTrackerBase(con);

    public class WOSJobTracker(RestService con) : WOSTrackerBase(con);

    public class WOSPosTracker(RestService con) : WOSTrackerBase(con);

    public class WOSPrinterTracker(RestService con) : WOSTrackerBase(con);
}
