/*
 * Tests the news and purchase-link service against items placed on CMSServer before each load. It
 * checks which items are kept for this app, platform, version and language, and how read marks
 * change the flags. Each test builds items through News, calls GetLastNews or GetPurchaseList,
 * then reads the service's lists and flags. The service is one shared instance, so the constructor
 * waits for storage and for the service to leave the Connecting state. Dispose clears the server,
 * marks everything read and fetches the purchase list again, so one test's items and links do not
 * reach the next.
 */
using System.Globalization;
using CallaRen.Data;
using CallaRen.Helper;
using CallaRen.Models;
using PriraFen.Resources.Localization;
using PriraFen.Services;
using WCloud.Client.CMS;
using WCloud.Client.CMS.Models;

namespace PriraFen.Tests;

public class CmsTests : IDisposable
{
    // The read marks are kept in the app's database by news id, so every item gets a fresh id.
    static int lastId = Random.Shared.Next(1_000_000, 1_000_000_000);
    readonly CMSService cms;

    public CmsTests()
    {
        PlatformHost.Boot();
        cms = CMSService.Instance;
        // A failed database start surfaces from Wait as an AggregateException and is swallowed, so
        // construction still goes on to wait for the service.
        try { MemoryStorage.Instance.WaitForDBInitializationAsync().Wait(); } catch (AggregateException) { }
        // The service's own first load runs in the background at start.
        SpinWait.SpinUntil(() => cms.ConnectState != ChatServerState.Connecting, 10000);
    }

    public void Dispose()
    {
        // The server is emptied first, so the purchase list fetched last comes from the cleared
        // server; SetAllNewsRead leaves no loaded item marked new.
        CMSServer.Clear();
        cms.SetAllNewsRead().Wait();
        cms.GetPurchaseList().Wait();
    }

    /// <summary>
    /// Gives the item the next id from lastId, fills only the fields the filters and tests read,
    /// and registers it on CMSServer before returning it. A null locale becomes the current web
    /// language, so by default the item is in the language the service asks for.
    /// </summary>
    static CMSNewV2 News(string type = "Normal", string app = null, string device = null, string minVersion = null, string locale = null)
    {
        var news = new CMSNewV2
        {
            NewsID = Interlocked.Increment(ref lastId), NewsType = type, NewsTitle = "Title", NewsDetail = "Detail",
            AppName = app, Device = device, MiniVersion = minVersion,
            locale = locale ?? LocalizationResourceManager.Instance.GetWebLangName(), createdAt = "2024-03-05T14:30:00",
        };
        CMSServer.AddNews(news);
        return news;
    }

    /// <summary>
    /// Lists are compared by id and order, not by object.
    /// </summary>
    static int[] Ids(IEnumerable<CMSNewV2> list) => list.Select(n => n.NewsID).ToArray();

    [Fact]
    public async Task LoadNews_KeepsItemsForThisAppPlatformAndVersion()
    {
        // Of six items, only three survive. OTHERAPP, iOS alone and a 2.0.0 minimum drop out, yet
        // the Critical item with that same minimum is kept. The Important item's lower-case app
        // name and comma lists with or without spaces still match.
        var plain = News(app: "BRINELOR", device: "Android");
        News(app: "OTHERAPP");
        News(device: "iOS");
        News(minVersion: "2.0.0");
        var critical = News("Critical", minVersion: "2.0.0");
        var important = News("Important", app: "otherapp, brinelor", device: "iOS,Android", minVersion: "1.0");

        await cms.GetLastNews();

        // The expected order is creation order: plain, critical, important.
        Assert.Equal(Ids(new[] { plain, critical, important }), Ids(cms.GetNewList()));
        Assert.All(cms.GetNewList(), n => Assert.True(n.isNew));
        // NewsDate keeps only the day part of createdAt.
        Assert.Equal("2024-03-05", cms.GetNewList()[0].NewsDate);
        Assert.True(cms.HasNews && cms.HasImportantNews && cms.HasCriticalNews);
        // Each Last property points at the unread item of its type.
        Assert.Equal(important.NewsID, cms.LastImportantNews.NewsID);
        Assert.Equal(critical.NewsID, cms.LastCriticalNews.NewsID);
    }

    [Fact]
    public async Task LoadNews_AsksInTheLanguageOfTheCulture()
    {
        // The shared manager's culture outlives the test, so it is saved here and put back in
        // finally.
        var saved = AppResources.Culture;
        try
        {
            // zh-CN maps to the web language zh, so only the zh item is kept and the en item is
            // filtered out.
            LocalizationResourceManager.Instance.SetCulture(new CultureInfo("zh-CN"));
            var chinese = News(locale: "zh");
            News(locale: "en");

            await cms.GetLastNews();

            Assert.Equal(new[] { chinese.NewsID }, Ids(cms.GetNewList()));
        }
        finally { LocalizationResourceManager.Instance.SetCulture(saved); }
    }

    [Fact]
    public async Task MarkRead_OneThenAll_AndLoadingAgainFindsThemSeen()
    {
        var important = News("Important");
        News();
        News("Critical");
        await cms.GetLastNews();

        // The Important item was created first, so it is at index 0; reading it clears
        // HasImportantNews and LastImportantNews, while the two unread items keep HasNews true.
        await cms.SetNewsRead(important.NewsID);
        Assert.False(cms.GetNewList()[0].isNew);
        Assert.True(cms.HasNews);
        Assert.False(cms.HasImportantNews);
        Assert.Null(cms.LastImportantNews);

        // Reloading takes the read mark back from storage, so only the first item stays read:
        // false, true, true.
        await cms.GetLastNews();
        Assert.Equal(new[] { false, true, true }, cms.GetNewList().Select(n => n.isNew));

        await cms.SetAllNewsRead();
        Assert.False(cms.HasNews || cms.HasImportantNews || cms.HasCriticalNews);
        Assert.Null(cms.LastCriticalNews);

        // A fresh load still finds every item seen, so the marks from SetAllNewsRead persist
        // across loads.
        await cms.GetLastNews();
        Assert.All(cms.GetNewList(), n => Assert.False(n.isNew));
        Assert.False(cms.HasNews);
    }

    [Fact]
    public async Task PurchaseLinks_FoundByPageName()
    {
        var lang = LocalizationResourceManager.Instance.GetWebLangName();
        // Links are added under the current web language, the one the service asks for.
        CMSServer.AddPurchaseLink(lang, "Printer", "https://store.example/printer");
        CMSServer.AddPurchaseLink(lang, "Filament", "https://store.example/filament");

        await cms.GetPurchaseList();

        Assert.Equal("https://store.example/filament", cms.GetPurchaseLink("Filament").Link);
        Assert.Equal("https://store.example/printer", cms.GetPurchaseLink("Printer").Link);
        // A page name with no link gives null.
        Assert.Null(cms.GetPurchaseLink("Unknown"));
    }

    // The installed version is 1.0.0; versions compare as numbers, part by part.
    [Theory]
    [InlineData("0.10", true)]
    [InlineData("1.10", false)]
    [InlineData("v2", false)]
    public void VersionMatched_ComparesNumbers(string minVersion, bool matched)
    {
        // Part by part, 0.10 has 0 below 1 and passes; 1.10 ties on 1, then 10 is above 0 and it
        // fails; v2 has no numeric first part and fails.
        Assert.Equal(matched, CMSHelper.VersionMatched(minVersion));
    }
}
