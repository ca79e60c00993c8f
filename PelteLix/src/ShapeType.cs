namespace PelteLix;

/// <summary>
/// What a drawn item is and so how it draws, hits and transforms; HandDraw is the canvases'
/// starting tool.
/// </summary>
public enum ShapeType
{
    HandDraw,
    Line,
    Circle,
    Rectangle,
    Text,
    Eraser,
    Image,
    InnerCutter
}
