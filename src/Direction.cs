/// <summary>
/// Four directions in clockwise order from Top (0), then None at 4.
/// </summary>
public enum Direction : int
{
    Top,
    Right,
    Bottom,
    Left,
    None
}
