/// <summary>
/// Kinds of tooltip; the lower-case name is the section title in the tooltip text.
/// </summary>
public enum ToolTipType
{
	Bonus,
	Monster,
	Moves,
	Score
}
