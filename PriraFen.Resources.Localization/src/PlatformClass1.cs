/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
using System.ComponentModel;
using System.Resources;

namespace PriraFen.Resources.Localization
{
    public class PlatformClass1
    {
        public PlatformClass1() { }
    }
}
