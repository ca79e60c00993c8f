/*
 * Wraps the REST calls for a remote mirror view over the shared `Connection` from the base
 * tracker. It fetches the current screen as JSON, fetches the model image as a stream, and posts
 * page commands to "mirror/page". Failures come back as null or as a fixed error string rather
 * than as thrown exceptions.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CallaRen.WOS.Data;
using CallaRen.Services;

namespace CallaRen.WOS;

/// <summary>
/// Groups a job's info with its progress in one object.
/// </summary>
public class WOSInfoAll
{
    public WOSJobInfo Info { get; set; }
    public WOSJobProgress Progress { get; set; }
}

public class WOSMirrorTracker(RestService con) : WOSTrackerBase(con)
{
    public async Task<WOSMirrorBaseData> GetCurrentScreen(CancellationToken cancelToken)
    {
        var screenInfo = await Connection.Get("mirror/current", cancelToken);
        // A null or empty reply and a body that fails to deserialize both return null, so callers
        // cannot tell these cases apart.
        if (!string.IsNullOrEmpty(screenInfo))
        {
            try
            {
                return JsonConvert.DeserializeObject<WOSMirrorBaseData>(screenInfo);
            }
            catch (Exception)
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    public async Task<System.IO.Stream> GetModelImage(CancellationToken cancelToken)
    {
        // The stream is handed back unread, so reading and disposing it is left to the caller.
        return await Connection.GetStream("mirror/image", cancelToken);
    }
    
    /// <summary>
    /// Posts only page and cmd, for example {"page":2,"cmd":5}. The three methods below post to the
    /// same endpoint and add one extra field.
    /// </summary>
    public async Task<string> SendMirrorCMD(int page, int cmd, CancellationToken cancelToken)
    {
        var data = new JObject()
        {
            { "page", page},
            { "cmd", cmd}
        };
        try
        {
            return await Connection.PostJson("mirror/page", data);
        }
        catch (WebException we)
        {
            // `Response` can be null, for instance when no reply arrived; the status is then null
            // and the generic message is returned. Only WebException is caught here, so other
            // exceptions reach the caller.
            var statuscode = (we.Response as HttpWebResponse)?.StatusCode;   
            if (statuscode == HttpStatusCode.BadRequest)
                return "400 The values given seem to not be acceptable";
            return "unknown webexception occured";
        }
    }
    /// <summary>
    /// The value goes out as "u8data" exactly as given; no byte range is checked here.
    /// </summary>
    public async Task<string> SendMirrorU8Data(int page, int cmd, int u8data, CancellationToken cancelToken)
    {
        var data = new JObject()
        {
            { "page", page},
            { "cmd", cmd},
            { "u8data", u8data}
        };
        try
        {
            return await Connection.PostJson("mirror/page", data);
        }
        catch (WebException we)
        {
            var statuscode = (we.Response as HttpWebResponse)?.StatusCode;   
            if (statuscode == HttpStatusCode.BadRequest)
                return "400 The values given seem to not be acceptable";
            return "unknown webexception occured";
        }
    }
    /// <summary>
    /// The value goes out as "u16data" with no range check here.
    /// </summary>
    public async Task<string> SendMirrorU16Data(int page, int cmd, int u16data, CancellationToken cancelToken)
    {
        var data = new JObject()
        {
            { "page", page},
            { "cmd", cmd},
            { "u16data", u16data}
        };
        try
        {
            return await Connection.PostJson("mirror/page", data);
        }
        catch (WebException we)
        {
            var statuscode = (we.Response as HttpWebResponse)?.StatusCode;   
            if (statuscode == HttpStatusCode.BadRequest)
                return "400 The values given seem to not be acceptable";
            return "unknown webexception occured";
        }
    }
    
    /// <summary>
    /// The text is sent under "message" alongside page and cmd.
    /// </summary>
    public async Task<string> SendMirrorMessage(int page, int cmd, string message, CancellationToken cancelToken)
    {
        var data = new JObject()
        {
            { "page", page},
            { "cmd", cmd},
            { "message", message}
        };
        try
        {
            return await Connection.PostJson("mirror/page", data);
        }
        catch (WebException we)
        {
            var statuscode = (we.Response as HttpWebResponse)?.StatusCode;   
            if (statuscode == HttpStatusCode.BadRequest)
                return "400 The values given seem to not be acceptable";
            return "unknown webexception occured";
        }
    }
}
