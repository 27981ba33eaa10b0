/// <summary>
/// Fourteen values; NoInfo at 0 is the default TutorialStep uses when a step sets no element.
/// </summary>
public enum GameInfoElement
{
	NoInfo = 0,
	GUIShield,
	GUIMoves,
	GUITarget,
	Ball,
	LWall,
	BWall,
	Cell,
	Lava,
	Stone,
	Spawn,
	AllInventory,
	Score,
	Progress,
};
