using CallaRen.Services;

namespace CallaRen.WOS
{
    /// <summary>
    /// Base of the per-area trackers: each one asks the server through the RestService it was
    /// created with and listens to its events.
    /// </summary>
    public abstract class WOSTrackerBase
    {
        protected RestService Connection { get; }

        protected WOSTrackerBase(RestService con)
        {
            Connection = con;
        }
    }
}
