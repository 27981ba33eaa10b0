/// <summary>
/// Two int-backed values: Lines at 0 and Shapes at 1.
/// </summary>
public enum GameType : int
{
    Lines = 0,
    Shapes,
}
