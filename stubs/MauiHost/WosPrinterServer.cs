// Part of the phone-platform stand-in: the printer's own WOS HTTP server, a device on loopback.
// It answers from Data/wos-printer.json (version, printer profiles, mirrored screen state); page
// commands change that screen state, and the screen image is a PNG drawn at start. Its push channel
// (a WebSocket at /ws) sends the file's status messages on connect, then what Push is given.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace MauiHost;

public class WosPrinterServer : LoopbackServer
{
    private readonly JObject data;
    private readonly JObject screen;
    private readonly byte[] image = DrawScreen();
    private readonly List<WebSocket> apps = new();

    private WosPrinterServer(JObject data)
    {
        this.data = data;
        screen = (JObject)data["mirror"];
    }

    public static WosPrinterServer Start()
        => new(JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "wos-printer.json"))));

    protected override void Handle(HttpListenerContext context)
    {
        switch (context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath)
        {
            case "GET /api/version": Reply(context, 200, data["version"].ToString(), "application/json"); break;
            case "GET /api/printerprofiles": Reply(context, 200, data["printerprofiles"].ToString(), "application/json"); break;
            case "GET /mirror/current": lock (screen) Reply(context, 200, screen.ToString(), "application/json"); break;
            case "GET /mirror/image": Reply(context, 200, image, "image/png"); break;
            case "POST /mirror/page": Page(context); break;
            case "GET /ws": PushChannel(context).Wait(); break;
            default: Reply(context, 404, "not found"); break;
        }
    }

    /// <summary>
    /// A page command {page, cmd[, u8data | u16data | message]} goes to its page and leaves its
    /// values in the screen state, which is the reply.
    /// </summary>
    private void Page(HttpListenerContext context)
    {
        using var reader = new StreamReader(context.Request.InputStream);
        var command = JObject.Parse(reader.ReadToEnd());
        var u8 = command.Value<long?>("u8data");
        var u16 = command.Value<long?>("u16data");
        if (command["page"] == null || command["cmd"] == null
            || u8 is < 0 or > 255 || u16 is < 0 or > 65535)
        {
            Reply(context, 400, "page and cmd required; u8data 0-255, u16data 0-65535");
            return;
        }
        lock (screen)
        {
            screen.Merge(command);
            Reply(context, 200, screen.ToString(Formatting.None), "application/json");
        }
    }

    /// <summary>The device's side: sends a status or log message to every connected app.</summary>
    public void Push(JObject message)
    {
        lock (apps) foreach (var app in apps) Send(app, message);
    }

    private async Task PushChannel(HttpListenerContext context)
    {
        var app = (await context.AcceptWebSocketAsync(null)).WebSocket;
        lock (apps) apps.Add(app);
        foreach (JObject message in data["messages"]) Send(app, message);
        try { while (app.State == WebSocketState.Open) await app.ReceiveAsync(new byte[256], CancellationToken.None); }
        catch (Exception) { }
        lock (apps) apps.Remove(app);
    }

    /// <summary>One send at a time on a socket; an app that has gone misses the message.</summary>
    private static void Send(WebSocket app, JObject message)
    {
        lock (app)
            try { app.SendAsync(Encoding.UTF8.GetBytes(message.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None).Wait(); }
            catch (Exception) { }
    }

    private static byte[] DrawScreen()
    {
        using var bitmap = new SKBitmap(160, 120);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.DarkSlateGray);
            using var paint = new SKPaint { Color = SKColors.Orange };
            canvas.DrawRect(20, 50, 120, 20, paint);
        }
        using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return png.ToArray();
    }
}
