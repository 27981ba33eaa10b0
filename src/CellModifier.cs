/// <summary>
/// Cell modifier values: 3 is a locking cell and 4 a burning cell (CellModel.isLocking/isBurning).
/// </summary>
public enum CellModifier
{
	None = 0,
	Lock = 3,
	Burn = 4,
};
