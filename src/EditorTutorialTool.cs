/// <summary>
/// Ten editor tool categories, numbered from Balls at 0 in declaration order.
/// </summary>
public enum EditorTutorialTool
{
	Balls = 0,
	Monsters,
	Artefacts,
	Colors,
	Actions,
	Steps,
	Inventory,
	Figures,
	GameInfoElements,
	TextTypes,
};
