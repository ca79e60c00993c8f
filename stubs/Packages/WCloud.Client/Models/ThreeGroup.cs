// Stand-in for the cloud SDK WCloud.Client (not to be had): the model group record and its
// author, with the members the app's group mapping reads.
namespace WCloud.Client.Models;

public class ThreeGroup
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string FirstImageUrl { get; set; }
    public ThreeGroupAuthor Author { get; set; }
}

public class ThreeGroupAuthor
{
    public string Name { get; set; }
    public string Avatar { get; set; }
}
