/// <summary>
/// Kind of path a PathRenderer draws; the game draws only the hint path.
/// </summary>
public enum PathType
{
	Hint
}
