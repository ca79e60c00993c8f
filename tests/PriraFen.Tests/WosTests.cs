using System.Net;
using System.Net.Sockets;
using CallaRen.Services;
using CallaRen.WOS;
using CallaRen.WOS.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace PriraFen.Tests;

public class WosTests : IDisposable
{
    private readonly IRestService rest;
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
        await rest.GetVesrion(CancellationToken.None);

        Assert.Equal("2.4.1", rest.Version.Server);
        Assert.Equal("MB-2", rest.Version.Device_hardware);
    }

    [Fact]
    public async Task ProfilesAreReadAndDroppedOnDisconnect()
    {
        var machineName = rest.MachineName;
        rest.Connect();
        await rest.profileTracker.GetProfiles(CancellationToken.None);

        Assert.True(rest.profileTracker.Hasprofiles);
        Assert.Equal(2, rest.profileTracker.Profiles.Count);
        Assert.Equal("D2", rest.profileTracker.ActivateProfile.Model);
        Assert.Equal(0.6f, rest.profileTracker.ActivateProfile.Extruder.NozzleDiameter);
        Assert.Equal("Desk Two", rest.MachineName);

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
        var page = (await mirror.GetCurrentScreen(CancellationToken.None)).page;

        Assert.Equal(7, JObject.Parse(await mirror.SendMirrorCMD(3, 7, CancellationToken.None)).Value<int>("cmd"));
        Assert.Equal(255, JObject.Parse(await mirror.SendMirrorU8Data(4, 1, 255, CancellationToken.None)).Value<int>("u8data"));
        Assert.Equal(65535, JObject.Parse(await mirror.SendMirrorU16Data(5, 2, 65535, CancellationToken.None)).Value<int>("u16data"));
        Assert.Equal("hello", JObject.Parse(await mirror.SendMirrorMessage(6, 3, "hello", CancellationToken.None)).Value<string>("message"));
        Assert.Equal(6, (await mirror.GetCurrentScreen(CancellationToken.None)).page);
        Assert.Equal("400 The values given seem to not be acceptable",
            await mirror.SendMirrorU8Data(4, 1, 256, CancellationToken.None));

        await mirror.SendMirrorCMD(page, 0, CancellationToken.None);
    }

    [Fact]
    public async Task UnreachablePrinterGivesEmptyReplyAndError()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        rest.IP = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string error = null;
        OnWOSErrorAction handler = e => error = e;
        rest.EventWOSError += handler;
        try
        {
            Assert.Equal("", await rest.Get("api/version", CancellationToken.None));
            Assert.NotNull(error);
            Assert.Equal("unknown webexception occured",
                await rest.mirrorTracker.SendMirrorCMD(1, 1, CancellationToken.None));
        }
        finally
        {
            rest.EventWOSError -= handler;
        }
    }

    [Fact]
    public void StatusAndLogDataAreParsed()
    {
        var option = new WOSOptionData(JObject.Parse("""{"option":{"led":true}}"""));
        Assert.True(option.Option_LED);
        Assert.False(option.Option_Silence_Mode);
        Assert.Equal(0f, option.Option_ZOffset);

        var endstop = new WOSEndstopData(JObject.Parse("""{"endstop":{"zmin":true}}"""));
        Assert.True(endstop.zmin);
        Assert.False(endstop.xmin || endstop.runout0);
        Assert.False(new WOSEndstopData(new JObject()).zmin);

        Assert.Equal(new[] { "1", "x" }, new WOSParamsData(JObject.Parse("""{"params":[1,"x"]}""")).ParamList);
        Assert.Null(new WOSParamsData(null).ParamList);

        var boot = new WOSLogBootData(JObject.Parse("""{"time":"08:00"}"""));
        Assert.Equal(("08:00", -1), (boot.time, boot.id));

        var error = new WOSLogErrorData(JObject.Parse("""{"id":4,"error":"E12","temp0":215}"""));
        Assert.Equal((4, "E12", 215, -1, -1, ""), (error.id, error.error, error.temp0, error.temp1, error.bed, error.time));

        var print = new WOSLogPrintData(JObject.Parse("""{"file":"cube.gcode","time_used":3725}"""));
        Assert.Equal(("cube.gcode", "1h2m5s", -1), (print.file, print.stime_used, print.filament_used));
        Assert.Equal("-1s", new WOSLogPrintData(new JObject()).stime_used);

        var summary = JsonConvert.DeserializeObject<WOSLogSummaryData>("""{"boot_count":3,"total_print_time":90061,"last_print_time":59}""");
        Assert.Equal((3, "1d1h1m1s", "59s"), (summary.boot_count, summary.str_total_print_time, summary.str_last_print_time));
    }

    [Theory]
    [InlineData(60, "1m0s")]
    [InlineData(3599, "59m59s")]
    [InlineData(3600, "1h0m0s")]
    [InlineData(86400, "1d0h0m0s")]
    [InlineData(-1, "-1s")]
    public void SecondsAreCarriedAtExactBoundaries(int seconds, string text)
    {
        Assert.Equal(text, WOSLogPrintData.SecondToHour(seconds));
        Assert.Equal(text, WOSLogSummaryData.SecondToHour(seconds));
    }
}
