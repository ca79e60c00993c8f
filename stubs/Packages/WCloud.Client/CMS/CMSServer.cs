// Stand-in for the maker's CMS server (reached through the cloud SDK WCloud.Client), in process:
// it holds news items and purchase links, each with a locale, and answers a query with the JSON
// body of the entries of the requested locale, in the order they were added.
using Newtonsoft.Json;
using WCloud.Client.CMS.Models;

namespace WCloud.Client.CMS;

public static class CMSServer
{
    static readonly object gate = new();
    static readonly List<CMSNewV2> news = new();
    static readonly List<(string Locale, CMSPurchaseLinkV1 Link)> links = new();

    public static void AddNews(CMSNewV2 item)
    {
        lock (gate) news.Add(item);
    }

    public static void AddPurchaseLink(string locale, string pageName, string link)
    {
        lock (gate) links.Add((locale, new CMSPurchaseLinkV1 { PageName = pageName, Link = link }));
    }

    public static void Clear()
    {
        lock (gate)
        {
            news.Clear();
            links.Clear();
        }
    }

    internal static string QueryNews(string locale)
    {
        lock (gate)
            return Reply(news.Where(n => Same(n.locale, locale)));
    }

    internal static string QueryPurchaseLinks(string locale)
    {
        lock (gate)
            return Reply(links.Where(l => Same(l.Locale, locale)).Select(l => l.Link));
    }

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    static string Reply<T>(IEnumerable<T> entries) =>
        JsonConvert.SerializeObject(new { data = entries.Select(e => new { attributes = e }) });
}
