// Stands in for SkiaSharp.Views.Maui's SKTouchEventArgs and SKTouchAction (package not served):
// one touch step at a location in surface pixels; a handler sets Handled to take it.
namespace SkiaSharp.Views.Maui;

public enum SKTouchAction
{
    Pressed,
    Moved,
    Released
}

public class SKTouchEventArgs : EventArgs
{
    public SKTouchEventArgs(SKTouchAction actionType, SKPoint location)
    {
        ActionType = actionType;
        Location = location;
    }

    public SKTouchAction ActionType { get; }

    public SKPoint Location { get; }

    public bool Handled { get; set; }
}
