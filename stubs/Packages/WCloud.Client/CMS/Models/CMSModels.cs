// Stand-in for the maker's cloud SDK WCloud.Client: the CMS record types, as the CMS replies carry
// them ({"data":[{"attributes":{...}}]}). isNew, NewsTime and NewsDate are the app's own and are not
// sent; a news item arrives unread.
using Newtonsoft.Json;

namespace WCloud.Client.CMS.Models;

public class CMSResponseData
{
    public List<CMSNewItem> data { get; set; } = new();
}

public class CMSNewItem
{
    public CMSNewV2 attributes { get; set; }
}

public class CMSNewV2
{
    public int NewsID { get; set; }
    public string NewsType { get; set; }
    public string NewsTitle { get; set; }
    public string NewsDetail { get; set; }
    public string AppName { get; set; }
    public string Device { get; set; }
    public string MiniVersion { get; set; }
    public string locale { get; set; }
    public string createdAt { get; set; }

    [JsonIgnore] public bool isNew { get; set; } = true;
    [JsonIgnore] public DateTime NewsTime { get; set; }
    [JsonIgnore] public string NewsDate { get; set; }
}

public class CMSPurchaseResponseData
{
    public List<CMSPurchaseLinkItem> data { get; set; } = new();
}

public class CMSPurchaseLinkItem
{
    public CMSPurchaseLinkV1 attributes { get; set; }
}

public class CMSPurchaseLinkV1
{
    public string PageName { get; set; }
    public string Link { get; set; }
}
