/*
 * Exercises the app's service and helper layer on a test platform host: analytics and crash
 * reports through the Countly singleton, log zipping and sharing, the page-refresh cache, IP
 * location lookup with a fallback server, text and size formatting, image sizes with Exif
 * rotation, permission prompts, a timed-out web client and a converter. Several tests swap shared
 * static state (lookup URL, location, console output, user account) and put it back in finally
 * blocks so later tests see the original values. Countly lists keep entries across tests, so
 * assertions look only at entries added after a recorded count, or at the last entry.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using CallaRen.Converter;
using CallaRen.Helper;
using CallaRen.Services;
using CallaRen.Settings;
using CountlySDK;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using SkiaSharp;

namespace PriraFen.Tests;

public class ServicesTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the platform host is booted before each test
    /// runs.
    /// </summary>
    public ServicesTests() => PlatformHost.Boot();

    private static async Task WaitFor(Func<bool> condition)
    {
        // Polls every 50 ms, at most 100 times (about five seconds), then asserts once more so a
        // condition that never turns true fails the test instead of passing silently.
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public void Analytics_EventsViewsSessionsAndExceptionLog()
    {
        var log = LogService.Instance;
        var countly = Countly.Instance;
        // Counts the events already recorded so that only the ones sent below are compared.
        var firstEvent = countly.Events.Count;

        log.SendEvent("Opened Settings");
        log.SendPageView("HomePage");
        log.SendModelView("Cookie Star");
        log.SendMotorUpdateInfo("1.0", "1.1");

        var events = countly.Events.Skip(firstEvent).ToList();
        // Four calls give three events: the page view is not an event but shows up in Views.
        Assert.Equal(new[] { "Opened Settings", "Model View", "Motor Update" }, events.Select(e => e.Key));
        Assert.Equal("HomePage", countly.Views.Last());
        Assert.Equal("Cookie Star", events[1].Segmentation["Model"]);
        Assert.Equal(("1.0", "1.1"), (events[2].Segmentation["Old Version"], events[2].Segmentation["New Version"]));

        var account = log.UserAccount;
        // An account is set so the report's custom info can be checked; finally restores the
        // previous one even if the send throws.
        log.UserAccount = "maker@example.com";
        try { log.SendExceptionLog("disk full 7f3a"); }
        finally { log.UserAccount = account; }
        var report = countly.Exceptions.Last();
        Assert.Equal($"ExceptionLog({AppInfo.VersionString}): disk full 7f3a", report.Error);
        Assert.True(report.Handled);
        Assert.Equal("maker@example.com", report.CustomInfo["Account"]);
        Assert.Equal("Android", report.CustomInfo["Device Platform"]);
        // Files are opened with ReadWrite sharing so reading does not clash with the logger, which
        // may still hold them open for writing.
        var logs = Directory.GetFiles(Path.Combine(FileSystem.AppDataDirectory, "logs")).Select(file =>
        {
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        });
        Assert.Contains(logs, text => text.Contains("[ERR] disk full 7f3a"));

        // Pause must close the running session (End set, no current session) and Resume must open
        // exactly one new one.
        Assert.NotNull(countly.CurrentSession);
        var sessions = countly.Sessions.Count;
        log.Pause();
        Assert.Null(countly.CurrentSession);
        Assert.NotNull(countly.Sessions.Last().End);
        log.Resume();
        Assert.NotNull(countly.CurrentSession);
        Assert.Equal(sessions + 1, countly.Sessions.Count);
    }

    /// <summary>
    /// Kept out of line so the task is unreachable once this frame returns, letting the collector
    /// finalize it with its exception never observed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void LoseFaultedTask(string message)
    {
        // Waiting on the handle blocks until the task has faulted without observing the exception,
        // which Wait or Result would rethrow.
        var task = Task.Run(() => throw new InvalidOperationException(message));
        ((IAsyncResult)task).AsyncWaitHandle.WaitOne();
    }

    [Fact]
    public async Task UnhandledException_ReachesCrashReport()
    {
        LoseFaultedTask("lost task 91c2");
        await WaitFor(() =>
        {
            // Collecting and waiting for finalizers on each poll gives the lost task's finalizer a
            // chance to raise the unobserved-exception event; ToList takes a snapshot before
            // searching.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return Countly.Instance.Exceptions.ToList().Any(e => e.Error.Contains("lost task 91c2"));
        });
        // Unlike the report from SendExceptionLog, this one must be marked as not handled.
        Assert.False(Countly.Instance.Exceptions.Last(e => e.Error.Contains("lost task 91c2")).Handled);
    }

    [Fact]
    public async Task Logs_ZippedAndShared()
    {
        // Logging a line first makes sure the logger has written into the logs folder before it is
        // zipped.
        Serilog.Log.Information("before sharing logs");
        var logsFolder = Path.Combine(FileSystem.AppDataDirectory, "logs");

        var zipPath = SerilogHelper.ZipedLogsPath();
        using (var zip = ZipFile.OpenRead(zipPath))
            Assert.Equal(Directory.GetFiles(logsFolder).Select(Path.GetFileName).Order(), zip.Entries.Select(e => e.FullName).Order());

        await SerilogHelper.ShareLogsAsync();
        // The host records share requests; the last one must be a file share of the same zip.
        var request = Assert.IsType<ShareFileRequest>(PlatformHost.Shares.Last());
        Assert.Equal("PriraFen Logs", request.Title);
        Assert.Equal(zipPath, request.File.FullPath);
    }

    [Fact]
    public void DataRefresh_PageFlagsAndCache()
    {
        var service = DataRefreshService.Instance;
        // Marking a page for refresh must also drop that page's cached entries, as the Exists
        // checks below show for the create and home pages.
        service.SetCreatePageIsLoaded();
        Assert.False(service.CreatePageNeedLoad());
        service.Add("creative_groups", new List<string> { "stars", "hearts" });
        service.SetCreatePageNeedRefresh();
        Assert.True(service.CreatePageNeedLoad());
        Assert.False(service.Exists("creative_groups"));
        service.SetCreatePageIsLoaded();
        Assert.False(service.CreatePageNeedLoad());

        service.SetHomePageIsLoaded();
        service.Add("home_categories", new List<string> { "news" });
        service.SetHomePageNeedRefresh();
        Assert.True(service.HomePageNeedLoad());
        Assert.False(service.Exists("home_categories"));
        service.SetHomePageIsLoaded();

        service.SetAigcListPageIsLoaded();
        Assert.False(service.AigcListPageNeedLoad());
        service.SetAigcListPageNeedRefresh();
        Assert.True(service.AigcListPageNeedLoad());
        service.SetAigcListPageIsLoaded();

        service.Add("groups", new List<string> { "a", "b" });
        Assert.Equal(new[] { "a", "b" }, service.Get<List<string>>("groups"));
        Assert.False(service.IsExpired("groups"));
        // A negative lifetime makes the entry expired at once, yet Get still returns 42, so
        // callers must check IsExpired themselves.
        service.Add("stale", 42, TimeSpan.FromMilliseconds(-1));
        Assert.True(service.IsExpired("stale"));
        Assert.Equal(42, service.Get<int>("stale"));
        Assert.True(service.Remove("groups"));
        Assert.False(service.Exists("groups"));
        // A missing key counts as expired and Get gives the type's default, null here.
        Assert.True(service.IsExpired("groups"));
        Assert.Null(service.Get<List<string>>("groups"));
        // Removes the leftover entry from the shared cache.
        service.Remove("stale");
    }

    /// <summary>
    /// Starts a lookup from a cleared location and polls until done holds (by default, until a
    /// country is set); the previous location is restored after the result is read.
    /// </summary>
    private static async Task<CallaRen.Models.LocationData> LookUpLocation(Func<bool> done = null)
    {
        var saved = LocationHelper.Location;
        LocationHelper.Location = new();
        try
        {
            LocationHelper.UpdateLocation();
            await WaitFor(done ?? (() => LocationHelper.Location.Country != null));
            return LocationHelper.Location;
        }
        finally { LocationHelper.Location = saved; }
    }

    [Fact]
    public async Task UpdateLocation_SetsAddressCityAndCountry()
    {
        var location = await LookUpLocation();
        Assert.Equal("127.0.0.1", location.IPAddress);
        // LookupServer.Places holds the city and country pair the local server answers for this
        // address.
        Assert.Equal(LookupServer.Places["127.0.0.1"], (location.City, location.Country));

        // An address the location lookup doesn't know gets an answer without "city": logged, the app goes on.
        var first = AppSettings.IPLookupUrl;
        var output = Console.Out;
        var log = new StringWriter();
        // The published bytes are served at a local URL, so the first server reports this address
        // and nothing else.
        AppSettings.IPLookupUrl = PlatformHost.Files.Publish("ip.php", "203.0.113.9"u8.ToArray());
        Console.SetOut(log);
        try
        {
            // The country never gets set here, so the wait ends on the message written to the
            // captured console output.
            var unknown = await LookUpLocation(() => log.ToString().Contains("请求发生异常"));
            Assert.Equal(("203.0.113.9", null), (unknown.IPAddress, unknown.City));
        }
        finally { Console.SetOut(output); AppSettings.IPLookupUrl = first; }
    }

    [Fact]
    public async Task UpdateLocation_FallsBackWhenFirstServerFails()
    {
        // Binding to port 0 gets a free port; stopping the listener leaves nothing listening
        // there, so the first server cannot be reached.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var deadPort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var first = AppSettings.IPLookupUrl;
        AppSettings.IPLookupUrl = $"http://127.0.0.1:{deadPort}/ip.php";
        try
        {
            var location = await LookUpLocation();
            Assert.Equal("127.0.0.1", location.IPAddress);
            // The address and city come from the second server, reached after the first one fails.
            Assert.Equal("Shenzhen", location.City);
        }
        finally { AppSettings.IPLookupUrl = first; }
    }

    /// <summary>
    /// 1024 stays in bytes and 1025 becomes KB, so a larger unit is used only above 1024 of the
    /// smaller; 1 &lt;&lt; 40 is 1024 to the fourth power and gives 1TB.
    /// </summary>
    [Theory]
    [InlineData(1024, "1024Byte")]
    [InlineData(1025, "1KB")]
    [InlineData(1L << 40, "1TB")]
    public void StringHelper_FormatBytesAtUnitBoundaries(long bytes, string expected)
        => Assert.Equal(expected, StringHelper.FormatBytes(bytes));

    [Fact]
    public void StringHelper_LinksAndReadableSizes()
    {
        // Two links in one text: Url holds the last one found, while the spans split the text so
        // that joining them gives it back unchanged.
        var text = "Manual: https://docs.example/guide?v=2#setup and http://shop.example/parts";
        var result = StringHelper.FormatTextWithLinks(text);
        Assert.True(result.HasUrl);
        Assert.Equal("http://shop.example/parts", result.Url);
        Assert.Equal(text, string.Concat(result.Text.Spans.Select(s => s.Text)));
        var link = result.Text.Spans[1];
        // The link span ends before "#setup", so the fragment stays in the plain text.
        Assert.Equal("https://docs.example/guide?v=2", link.Text);
        Assert.Equal(TextDecorations.Underline, link.TextDecorations);
        Assert.False(StringHelper.FormatTextWithLinks("no link here").HasUrl);
        // Links with the mailto scheme are found too.
        Assert.Equal("mailto:help@maker.example", StringHelper.FormatTextWithLinks("Write to mailto:help@maker.example today").Url);

        Assert.Equal("1KB", StringHelper.Bytes2ReadableFileSize(1024));
        // This method stays in KB at exactly 1024 KB, while 3 << 20 bytes gives 3MB.
        Assert.Equal("1024KB", StringHelper.Bytes2ReadableFileSize(1 << 20));
        Assert.Equal("3MB", StringHelper.Bytes2ReadableFileSize(3 << 20));
        Assert.Equal("2GB", StringHelper.Bytes2ReadableFileSize(2L << 30));
    }

    [Fact]
    public void MetaDataHelper_ImageSizeFromFileAndStream()
    {
        var image = Path.Combine(FileSystem.CacheDirectory, "size-test.png");
        using (var bitmap = new SKBitmap(30, 20))
        using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
            File.WriteAllBytes(image, data.ToArray());
        var notImage = Path.Combine(FileSystem.CacheDirectory, "size-test.txt");
        File.WriteAllText(notImage, "not an image");

        var fromFile = MetaDataHelper.GetImageSize(image);
        Assert.Equal((30, 20), (fromFile.Width, fromFile.Height));
        using (var stream = File.OpenRead(image))
        {
            var fromStream = MetaDataHelper.GetImageSize(stream);
            Assert.Equal((30, 20), (fromStream.Width, fromStream.Height));
        }
        // A file that is not an image gives null, not an exception.
        Assert.Null(MetaDataHelper.GetImageSize(notImage));

        // A photo whose Exif orientation is a quarter turn (6): shown 20 wide and 30 high.
        var photo = Path.Combine(FileSystem.CacheDirectory, "size-test.jpg");
        using (var bitmap = new SKBitmap(30, 20))
        using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
        {
            byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, 6, 0, 0, 0, 0, 0, 0 };
            var jpeg = data.ToArray();
            // The Exif segment goes directly after the two-byte JPEG start marker, where readers
            // look for it.
            File.WriteAllBytes(photo, jpeg[..2].Concat(exif).Concat(jpeg[2..]).ToArray());
        }
        var turned = MetaDataHelper.GetImageSize(photo);
        Assert.Equal((20, 30), (turned.Width, turned.Height));
        using (var stream = File.OpenRead(photo))
        {
            var turnedFromStream = MetaDataHelper.GetImageSize(stream);
            Assert.Equal((20, 30), (turnedFromStream.Width, turnedFromStream.Height));
        }
    }

    /// <summary>Stands for a permission of the platform: its state and the user's answer.</summary>
    private class PlatformPermission : Permissions.BasePermission
    {
        /// <summary>
        /// Static so the test can set them before PermissionHelper makes its own instance from the
        /// type argument; RequestAsync stores the answer as the new status and counts each call.
        /// </summary>
        public static PermissionStatus Status, Answer;
        public static int Requests;
        public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Status);
        public override Task<PermissionStatus> RequestAsync()
        {
            Requests++;
            Status = Answer;
            return Task.FromResult(Status);
        }
        public override void EnsureDeclared() { }
        public override bool ShouldShowRationale() => false;
    }

    [Fact]
    public async Task PermissionHelper_GrantedOrRequested()
    {
        PlatformPermission.Status = PermissionStatus.Granted;
        PlatformPermission.Requests = 0;
        // A granted status returns true without any request.
        Assert.True(await PermissionHelper.CheckAndRequest<PlatformPermission>("camera"));
        Assert.Equal(0, PlatformPermission.Requests);

        PlatformPermission.Status = PermissionStatus.Denied;
        PlatformPermission.Answer = PermissionStatus.Granted;
        // A denied status leads to exactly one request, whose answer becomes the result.
        Assert.True(await PermissionHelper.CheckAndRequest<PlatformPermission>("camera"));
        Assert.Equal(1, PlatformPermission.Requests);
    }

    [Fact]
    public void TimeoutWebClient_GivesUpOnSilentServer()
    {
        // The listener accepts connections but never replies, so the download can only end through
        // the client's timeout.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var url = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/";
            var watch = Stopwatch.StartNew();
            var ex = Assert.Throws<WebException>(() => new TimeoutWebClient(300).DownloadString(url));
            Assert.Equal(WebExceptionStatus.Timeout, ex.Status);
            // Finishing within five seconds shows that the 300 given to the client ended the call,
            // not the much longer default request timeout.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
        }
        finally { silent.Stop(); }
    }

    [Fact]
    public void IntToBoolConverter_BothWays()
    {
        var converter = new IntToBoolConverter();
        // 5 gives false and 6 gives true; back the other way, true gives 6 and false gives 0.
        Assert.False((bool)converter.Convert(5, typeof(bool), null, null));
        Assert.True((bool)converter.Convert(6, typeof(bool), null, null));
        Assert.Equal(6, converter.ConvertBack(true, typeof(int), null, null));
        Assert.Equal(0, converter.ConvertBack(false, typeof(int), null, null));
    }
}
