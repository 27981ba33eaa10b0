/// <summary>
/// What a click on a board cell does in the tutorial editor: the tool tab picked in GUITutorial and, for that tab,
/// its action, colour or piece type.
/// </summary>
public class TutorialToolData
{
	public EditorTutorialTool tool;
	public EditorTutorialAction action;
	public int colorType;
	// For a piece with two colours (GUITutorial.ValidateColorNum): 0 paints its colour, 1 its next colour.
	public int colorIndex;
	// The piece the Monsters or Artefacts tab puts on a cell.
	public ArtefactType artefactType;
}
