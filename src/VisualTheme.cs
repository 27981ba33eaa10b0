/// <summary>
/// Art set a CellObjectSystem belongs to; the game ships one, the forest.
/// </summary>
public enum VisualTheme
{
	Forest
}
