// Stands in for BitmapToVector's PotraceParam (package not served): the tracing settings the
// callers pass; they only ever pass the defaults, which PotraceSkiaSharp.Trace applies.
namespace BitmapToVector;

public class PotraceParam
{
}
