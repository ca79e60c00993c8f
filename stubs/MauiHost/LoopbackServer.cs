// Part of the phone-platform stand-in: the base of its local HTTP servers, which listen on
// 127.0.0.1 only, on a free port, and hand each request to the server that derives from it.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MauiHost;

public abstract class LoopbackServer
{
    private readonly HttpListener listener = new();

    /// <summary>"127.0.0.1:port", the form a setting or a printer IP takes.</summary>
    public string Address { get; }

    /// <summary>"http://127.0.0.1:port/".</summary>
    public string BaseUrl => $"http://{Address}/";

    protected LoopbackServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Address = $"127.0.0.1:{port}";
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        _ = Task.Run(AcceptLoop);
    }

    private async Task AcceptLoop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() =>
            {
                try { Handle(context); }
                catch (Exception ex) { Reply(context, 500, ex.Message); }
                finally { try { context.Response.Close(); } catch (Exception) { } }
            });
        }
    }

    /// <summary>Answers one request; the response is closed after it returns.</summary>
    protected abstract void Handle(HttpListenerContext context);

    protected static void Reply(HttpListenerContext context, int status, string body, string contentType = "text/plain")
        => Reply(context, status, Encoding.UTF8.GetBytes(body), contentType);

    protected static void Reply(HttpListenerContext context, int status, byte[] body, string contentType)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }
}
