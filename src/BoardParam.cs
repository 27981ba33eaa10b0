/// <summary>
/// One keyed parameter of a level: the booster a chest gives and the weight of that pick among
/// the level's chest parameters. A null inventoryType is a chest that gives nothing.
/// </summary>
public class BoardParam
{
	public InventoryType? inventoryType;
	public float chestProbability;

	public BoardParam(InventoryType? inventoryType, float chestProbability)
	{
		this.inventoryType = inventoryType;
		this.chestProbability = chestProbability;
	}
}
