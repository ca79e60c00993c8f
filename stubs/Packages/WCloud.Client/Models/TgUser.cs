// Stand-in for the cloud SDK WCloud.Client (not to be had): the storage service's user record,
// with the members the app's user mapping reads.
namespace WCloud.Client.Models;

public class TgUser
{
    public string Id { get; set; }
    public string Name { get; set; }
    public long TotalSpace { get; set; }
    public long UsedSpace { get; set; }
    public List<string> UploadedIds { get; set; }
    public List<string> CollectedIds { get; set; }
}
