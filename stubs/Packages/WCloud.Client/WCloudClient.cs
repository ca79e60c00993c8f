// Stand-in for the maker's cloud SDK WCloud.Client (not to be had): the client object the app
// holds. Its parts talk to in-process stand-ins of the chat and CMS servers.
using WCloud.Client.Chat;
using WCloud.Client.CMS;

namespace WCloud.Client;

public class WCloudClient
{
    public ChatApi Chat { get; } = new();
    public ChatSocketClient ChatSocket { get; } = new();
    public CMSApi CMS { get; } = new();
}
