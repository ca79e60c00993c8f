// Stand-in for the cloud SDK WCloud.Client (not to be had): the account service's ("door") user
// record, with the members the app's user mapping reads; names as the service spells them.
namespace WCloud.Client.Door.Models;

public class DoorUser
{
    public string id { get; set; }
    public string UserID { get; set; }
    /// <summary>Date and time as text.</summary>
    public string createdTime { get; set; }
    public string customerId { get; set; }
    public string tenantId { get; set; }
    public string email { get; set; }
    public string phone { get; set; }
    public string avatar { get; set; }
    public string displayName { get; set; }
    public string chatwoot { get; set; }
    public string shopify { get; set; }
    public string apple { get; set; }
    public string google { get; set; }
    /// <summary>Free key/value settings, e.g. linked_email.</summary>
    public Dictionary<string, string> properties { get; set; }
}
