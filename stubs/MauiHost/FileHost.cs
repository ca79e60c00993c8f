// Part of the phone-platform stand-in: a loopback file host for the images the app downloads
// (avatars, web images), serving what was published to it under /files/.
using System.Collections.Concurrent;
using System.Net;

namespace MauiHost;

public class FileHost : LoopbackServer
{
    private readonly ConcurrentDictionary<string, byte[]> files = new();

    /// <summary>Serves data under name and returns its URL.</summary>
    public string Publish(string name, byte[] data)
    {
        files[name] = data;
        return BaseUrl + "files/" + Uri.EscapeDataString(name);
    }

    protected override void Handle(HttpListenerContext context)
    {
        var path = context.Request.Url.AbsolutePath;
        if (path.StartsWith("/files/") && files.TryGetValue(Uri.UnescapeDataString(path[7..]), out var data))
            Reply(context, 200, data, "application/octet-stream");
        else
            Reply(context, 404, "not found");
    }
}
