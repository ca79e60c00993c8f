// Stand-in for the maker's cloud SDK WCloud.Client: its CMS part, asking the in-process CMS server
// stand-in (CMSServer) for one locale's news or purchase links and reading the JSON reply.
using Newtonsoft.Json;
using WCloud.Client.CMS.Models;
using WCloud.Client.Models;

namespace WCloud.Client.CMS;

public class CMSApi
{
    // Dates such as createdAt stay the strings the server sent.
    static readonly JsonSerializerSettings settings = new() { DateParseHandling = DateParseHandling.None };

    public Task<CloudResponse<CMSResponseData>> GetLastNews(string lang) =>
        Task.FromResult(Read<CMSResponseData>(CMSServer.QueryNews(lang)));

    public Task<CloudResponse<CMSPurchaseResponseData>> GetPurchaseInfos(string lang) =>
        Task.FromResult(Read<CMSPurchaseResponseData>(CMSServer.QueryPurchaseLinks(lang)));

    static CloudResponse<T> Read<T>(string body) =>
        new CloudResponse<T> { IsSuccess = true, SerialObj = JsonConvert.DeserializeObject<T>(body, settings) };
}
