using System.ComponentModel;
using System.Resources;

namespace PriraFen.Resources.Localization
{
    public class PlatformClass1
    {
        public PlatformClass1() { }
    }

    /// <summary>
    /// Exposes the Android designer resource type under this namespace without adding members.
    /// </summary>
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
        public Resource() { }
    }
}
