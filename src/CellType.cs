/// <summary>
/// Cell types and the level editor's tool grid. Empty (a hole) and Wall (a cell balls can use)
/// are the two cell types; each grid tool is the EditorInventoryItemType it does.
/// </summary>
public static class CellType
{
	public const int Empty = (int)EditorInventoryItemType.Ground;
	public const int Wall = (int)EditorInventoryItemType.Wall;

	// tool grid: cells
	public const int Road = (int)EditorInventoryItemType.Wall;
	public const int Hole = (int)EditorInventoryItemType.Burn;
	public const int Block = (int)EditorInventoryItemType.Lock;

	// tool grid: what comes onto a cell
	public const int BlueBead = (int)EditorInventoryItemType.SpawnBall;
	public const int GreenBead = (int)EditorInventoryItemType.SpawnMonster;
	public const int RedBead = (int)EditorInventoryItemType.SpawnPlate;
	public const int BlackBead = (int)EditorInventoryItemType.SpawnArtefactDigger;
	public const int BlackBox = (int)EditorInventoryItemType.SpawnArtefactDragon;

	// tool grid: walls and moving cells
	public const int BlueBox = (int)EditorInventoryItemType.Source;
	public const int GreenBox = (int)EditorInventoryItemType.Target;
	public const int RedBox = (int)EditorInventoryItemType.ArrowCW;

	// tool grid: shots
	public const int BlueBeadThrower = (int)EditorInventoryItemType.ShootTop;
	public const int GreenBeadThrower = (int)EditorInventoryItemType.ShootRight;
	public const int RedBeadThrower = (int)EditorInventoryItemType.ShootBottom;
	public const int BlackBeadThrower = (int)EditorInventoryItemType.ShootLeft;
}
