/// <summary>
/// Fourteen editor actions, numbered from Delete at 0 in declaration order.
/// </summary>
public enum EditorTutorialAction
{
	Delete = 0,
	Rotate,
	MoveAuto,
	Move,
	Source,
	Target,
	Flag,
	Plate,
	Swirl,
	Mark,
	DeleteMarked,
	InfoElement,
	MoveCellsForward,
	MoveCellsBack,
};
