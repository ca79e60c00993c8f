/*
 * Exercises the shared REST client against the printer that PlatformHost boots. It covers version
 * and profile reads, screen mirroring, connection failures, pushed status and log messages, and
 * the seconds-to-text formatting of log data. The constructor points the singleton at the printer,
 * and Dispose puts its previous IP back, so each test leaves the client as it found it.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using CallaRen.Services;
using CallaRen.WOS;
using CallaRen.WOS.Data;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace PriraFen.Tests;

public class WosTests : IDisposable
{
    private readonly IRestService rest;
    /// <summary>
    /// IP the shared client had before this test, restored by Dispose.
    /// </summary>
    private readonly string ip;

    public WosTests()
    {
        PlatformHost.Boot();
        rest = IRestService.Instance;
        ip = rest.IP;
        rest.IP = PlatformHost.Printer.Address;
    }

    public void Dispose() => rest.IP = ip;

    [Fact]
    public async Task VersionIsRead()
    {
        await rest.GetVersion(CancellationToken.None);

        Assert.Equal("2.4.1", rest.Version.Server);
        Assert.Equal("MB-2", rest.Version.Device_hardware);
    }

    [Fact]
    public async Task ProfilesAreReadAndDroppedOnDisconnect()
    {
        // Reading profiles overwrites MachineName ("Desk Two" below), so it is saved here and
        // restored after Close.
        var machineName = rest.MachineName;
        rest.Connect();
        await rest.profileTracker.GetProfiles(CancellationToken.None);

        Assert.True(rest.profileTracker.Hasprofiles);
        Assert.Equal(2, rest.profileTracker.Profiles.Count);
        Assert.Equal("D2", rest.profileTracker.ActiveProfile.Model);
        Assert.Equal(0.6f, rest.profileTracker.ActiveProfile.Extruder.NozzleDiameter);
        var volume = rest.profileTracker.ActiveProfile.Volume;
        Assert.Equal((300, 250, 400), (volume.Width, volume.Depth, volume.Height));
        Assert.Equal("Desk Two", rest.MachineName);

        // Close must clear the profile list and report Disconnected, as the asserts below check.
        rest.Close();
        rest.MachineName = machineName;
        Assert.Equal(WOSServerState.Disconnected, rest.ServerState);
        Assert.False(rest.profileTracker.Hasprofiles);
        Assert.Empty(rest.profileTracker.Profiles);
    }

    [Fact]
    public async Task ScreenStateIsRead()
    {
        var screen = await rest.mirrorTracker.GetCurrentScreen(CancellationToken.None);

        Assert.Equal("printing", screen.state);
        Assert.Equal(210.5, screen.tool0);
        Assert.Equal(20, screen.percent);
        Assert.Equal("DT-0001", screen.serial);
    }

    [Fact]
    public async Task ScreenImageIsRead()
    {
        using var stream = await rest.mirrorTracker.GetModelImage(CancellationToken.None);
        using var bitmap = SKBitmap.Decode(stream);

        Assert.True(bitmap.Width > 0 && bitmap.Height > 0);
    }

    [Fact]
    public async Task MirrorCommandsAreSent()
    {
        var mirror = rest.mirrorTracker;
        // The starting page is kept so the last line can send the screen back to it.
        var page = (await mirror.GetCurrentScreen(CancellationToken.None)).page;

        // Each reply is JSON echoing the value sent; 255 and 65535 are the top of the u8 and u16
        // ranges.
        Assert.Equal(7, JObject.Parse(await mirror.SendMirrorCMD(3, 7, CancellationToken.None)).Value<int>("cmd"));
        Assert.Equal(255, JObject.Parse(await mirror.SendMirrorU8Data(4, 1, 255, CancellationToken.None)).Value<int>("u8data"));
        Assert.Equal(65535, JObject.Parse(await mirror.SendMirrorU16Data(5, 2, 65535, CancellationToken.None)).Value<int>("u16data"));
        Assert.Equal("hello", JObject.Parse(await mirror.SendMirrorMessage(6, 3, "hello", CancellationToken.None)).Value<string>("message"));
        // The first argument of the message call, 6, is now the page the screen reports.
        Assert.Equal(6, (await mirror.GetCurrentScreen(CancellationToken.None)).page);
        // 256 is one past the u8 range; the rejection comes back as the reply text, not as an
        // exception.
        Assert.Equal("400 The values given seem to not be acceptable",
            await mirror.SendMirrorU8Data(4, 1, 256, CancellationToken.None));

        await mirror.SendMirrorCMD(page, 0, CancellationToken.None);
    }

    [Fact]
    public async Task UnreachablePrinterGivesEmptyReplyAndError()
    {
        // Binding to port 0 picks a free loopback port, and stopping the listener at once leaves
        // nothing accepting there, so every request is refused.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        rest.IP = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string error = null;
        OnWOSErrorAction handler = e => error = e;
        // State changes can arrive on another thread, so they are queued and taken with a timeout.
        var states = new BlockingCollection<WOSServerState>();
        OnStateChangeAction state = states.Add;
        rest.EventWOSError += handler;
        rest.EventWOSStateChanged += state;
        try
        {
            // A failed Get returns an empty string and reports through EventWOSError instead of
            // throwing.
            Assert.Equal("", await rest.Get("api/version", CancellationToken.None));
            Assert.NotNull(error);
            Assert.Equal("unknown webexception occured",
                await rest.mirrorTracker.SendMirrorCMD(1, 1, CancellationToken.None));

            error = null;
            rest.Connect();
            // A failed Connect shows up as a Disconnected state change within five seconds.
            Assert.True(states.TryTake(out var closed, 5000));
            Assert.Equal(WOSServerState.Disconnected, closed);
            Assert.NotNull(error);

            // An empty IP fails with the same reply text as a refused port.
            rest.IP = "";
            Assert.Equal("unknown webexception occured",
                await rest.mirrorTracker.SendMirrorCMD(1, 1, CancellationToken.None));
        }
        finally
        {
            // The client is a shared singleton, so handlers are removed to keep later tests from
            // writing into these locals.
            rest.EventWOSError -= handler;
            rest.EventWOSStateChanged -= state;
        }
    }

    [Fact]
    public void StatusAndLogMessagesRaiseTheirEvents()
    {
        var seen = new BlockingCollection<string>();
        // Keyed by event name so the same table can attach and detach every handler through
        // reflection; each handler flattens its event data into one string.
        var handlers = new Dictionary<string, Delegate>
        {
            [nameof(rest.EventWOSStateChanged)] = (OnStateChangeAction)(s => seen.Add(s.ToString())),
            [nameof(rest.EventWOSError)] = (OnWOSErrorAction)(e => seen.Add("error")),
            [nameof(rest.EventWOSOptionDataReceived)] = (OnOptionDataAction)(d => seen.Add($"option {d.Option_LED} {d.Option_Silence_Mode} {d.Option_ZOffset}")),
            [nameof(rest.EventWOSEndstopDataReceived)] = (OnEndstopDataAction)(d => seen.Add($"endstop {d.xmin} {d.zmin} {d.zmax}")),
            [nameof(rest.EventWOSParamsDataReceived)] = (OnParamsDataAction)(d => seen.Add("params " + string.Join(",", d.ParamList))),
            [nameof(rest.EventWOSUpdateStatusReceived)] = (OnUpdateStatusDataAction)(d => seen.Add($"update {d.device} {d.status}")),
            [nameof(rest.EventWOSLogSummaryReceived)] = (OnLogSummaryDataAction)(d => seen.Add($"summary {d.boot_count} {d.str_total_print_time} {d.str_last_print_time}")),
            [nameof(rest.EventWOSLogBootReceived)] = (OnLogBootDataAction)(d => seen.Add($"boot {d.id} {d.time}")),
            [nameof(rest.EventWOSLogPrintReceived)] = (OnLogPrintDataAction)(d => seen.Add($"print {d.file} {d.stime_used} {d.filament_used}")),
            [nameof(rest.EventWOSLogErrorReceived)] = (OnLogErrorDataAction)(d => seen.Add($"log_error {d.id} {d.error} {d.temp0} {d.temp1}")),
        };
        // Takes count items, waiting up to five seconds for each; a timeout yields "nothing", so a
        // missing event shows in the assertion instead of hanging the test.
        string[] Next(int count) => Enumerable.Range(0, count).Select(_ => seen.TryTake(out var s, 5000) ? s : "nothing").ToArray();
        foreach (var (name, handler) in handlers) typeof(IRestService).GetEvent(name).AddEventHandler(rest, handler);
        try
        {
            rest.Connect();
            // Connect raises Connected, then one event per message type, and no error event.
            Assert.Equal(new[] { "Connected", "option True False -0.25", "endstop True False True", "params 12.5,40,3",
                "update motor done", "summary 14 1d1h1m1s 1h2m5s", "boot 14 2024-05-02 08:00",
                "print cube.gcode 1h2m5s 1200", "log_error 2 E12 heater 215 -1" }, Next(9));

            // Each message leaves fields out. The expected strings show the defaults: false for
            // flags, 0 for the z offset, and -1 for ids, temperatures and filament. The unknown
            // key "nope" raises only the error event.
            foreach (var message in new[] { """{"option":{"silence_mode":true}}""", """{"endstop":{"zmin":true}}""",
                """{"params":["x"]}""", """{"update":{"device":"screen","status":"failed"}}""",
                """{"log_summary":{"boot_count":15,"total_print_time":60,"last_print_time":59}}""", """{"log_boot":{"time":"09:30"}}""",
                """{"log_print":{"file":"gear.gcode","time_used":59}}""", """{"log_error":{"error":"E3"}}""", """{"nope":1}""" })
                PlatformHost.Printer.Push(JObject.Parse(message));
            // Seconds are formatted dropping leading zero units: total_print_time 60 gives "1m0s",
            // while 59 gives "59s".
            Assert.Equal(new[] { "option False True 0", "endstop False True False", "params x", "update screen failed",
                "summary 15 1m0s 59s", "boot -1 09:30", "print gear.gcode 59s -1", "log_error -1 E3 -1 -1", "error" }, Next(9));

            rest.Close();
            // After Close a pushed message raises no data event; only the Disconnected change
            // arrives, and nothing else within half a second.
            PlatformHost.Printer.Push(JObject.Parse("""{"log_boot":{"id":1}}"""));
            Assert.Equal("Disconnected", Next(1)[0]);
            Assert.False(seen.TryTake(out _, 500));
        }
        finally
        {
            foreach (var (name, handler) in handlers) typeof(IRestService).GetEvent(name).RemoveEventHandler(rest, handler);
        }
    }

    /// <summary>
    /// Each value is exactly one minute, hour or day, so the next unit must carry and the lower
    /// ones print as zeros: 3600 gives "1h0m0s".
    /// </summary>
    [Theory]
    [InlineData(60, "1m0s")]
    [InlineData(3600, "1h0m0s")]
    [InlineData(86400, "1d0h0m0s")]
    public void SecondsAreCarriedAtExactBoundaries(int seconds, string text)
    {
        // Both log data types format the same way, so each is checked against the same text.
        Assert.Equal(text, WOSLogPrintData.SecondToHour(seconds));
        Assert.Equal(text, WOSLogSummaryData.SecondToHour(seconds));
    }
}
