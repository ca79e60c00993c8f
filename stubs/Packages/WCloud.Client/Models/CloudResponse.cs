// Stand-in for the maker's cloud SDK WCloud.Client (not to be had): the wrapper every SDK call
// answers with; SerialObj is the server's answer, read as the requested type.
namespace WCloud.Client.Models;

public class CloudResponse<T>
{
    public bool IsSuccess { get; set; }
    public T SerialObj { get; set; }
}
