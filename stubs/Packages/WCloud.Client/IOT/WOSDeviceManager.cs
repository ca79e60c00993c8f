// Stand-in for the maker's cloud SDK WCloud.Client (not to be had): its IOT device manager, which
// the app's IRestService only holds; nothing of it is called.
namespace WCloud.Client.IOT;

public class WOSDeviceManager
{
}
