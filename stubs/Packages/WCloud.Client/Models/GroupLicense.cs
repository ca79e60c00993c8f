// Stand-in for the cloud SDK WCloud.Client (not to be had): its licence record, with the members
// the app's licence mapping reads and writes.
namespace WCloud.Client.Models;

public class GroupLicense
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
}
