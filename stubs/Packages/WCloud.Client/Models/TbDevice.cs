// Stand-in for the cloud SDK WCloud.Client (not to be had): the device record, with the members
// the app's device mapping reads. Its ids are objects that carry the id text.
namespace WCloud.Client.Models;

public class TbDevice
{
    public TbEntityId Id { get; set; }
    public TbEntityId CustomerId { get; set; }
    public TbEntityId TenantId { get; set; }
    /// <summary>Unix time in milliseconds.</summary>
    public long CreatedTime { get; set; }
    public string Name { get; set; }
    public string Label { get; set; }
    public string Type { get; set; }
    public object Profile { get; set; }
    public bool? Active { get; set; }
}

public class TbEntityId
{
    public string Id { get; set; }
}
