// Part of the phone-platform stand-in: the public-IP lookup and the IP-location lookup the app
// asks (LocationHelper). "GET /ip.php" answers the caller's address as plain text;
// "GET /{address}/json/" answers the city and country of an address from a small table, as JSON.
using System.Net;
using System.Text.Json;
using CallaRen.Settings;

namespace MauiHost;

public class LookupServer : LoopbackServer
{
    /// <summary>Address → (city, country).</summary>
    public static readonly Dictionary<string, (string City, string Country)> Places = new()
    {
        ["127.0.0.1"] = ("Shenzhen", "China"),
        ["::1"] = ("Shenzhen", "China"),
        ["192.0.2.1"] = ("Hamburg", "Germany"),
        ["198.51.100.7"] = ("Austin", "United States"),
    };

    /// <summary>Starts the server and points the app's three lookup addresses at it.</summary>
    public static LookupServer Start()
    {
        var server = new LookupServer();
        AppSettings.IPLookupUrl = server.BaseUrl + "ip.php";
        AppSettings.IPLookupFallbackUrl = server.BaseUrl + "ip.php";
        AppSettings.IPLocationBaseUrl = server.BaseUrl;
        return server;
    }

    protected override void Handle(HttpListenerContext context)
    {
        var path = context.Request.Url.AbsolutePath;
        if (path == "/ip.php")
        {
            Reply(context, 200, context.Request.RemoteEndPoint.Address.ToString());
            return;
        }
        var parts = path.Trim('/').Split('/');
        if (parts.Length == 2 && parts[1] == "json")
        {
            var address = Uri.UnescapeDataString(parts[0]);
            var body = Places.TryGetValue(address, out var place)
                ? JsonSerializer.Serialize(new { ip = address, city = place.City, country_name = place.Country })
                : JsonSerializer.Serialize(new { ip = address, error = true, reason = "Unknown address" });
            Reply(context, place.City == null ? 404 : 200, body, "application/json");
            return;
        }
        Reply(context, 404, "Not found");
    }
}
