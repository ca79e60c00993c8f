/*
 * Declares an empty public class with no members.
 */
namespace PelteLix;

public class PlatformClass1
{
}
