/// <summary>
/// Level editor tools, compared as ints with GUIMain.selectedCellType. Ground and Wall equal the
/// cell types they paint, Lock and Burn the cell modifiers they set; Source (20) and Target (21)
/// are the tools that put a wall on and take it off (EditorWallView).
/// </summary>
public enum EditorInventoryItemType
{
	Ground = 0,
	Wall = 1,
	Lock = 3,
	Burn = 4,
	SpawnBall = 5,
	SpawnMonster = 6,
	SpawnPlate = 7,
	SpawnArtefactDigger = 8,
	SpawnArtefactDragon = 9,
	ShootTop = 10,
	ShootRight = 11,
	ShootBottom = 12,
	ShootLeft = 13,
	ArrowCW = 14,
	Source = 20,
	Target = 21,
};
