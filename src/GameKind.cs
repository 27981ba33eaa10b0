/// <summary>
/// Four int-backed values with explicit numbers: Survival 0, Terminator 1, Plates 2, Figures 3.
/// </summary>
public enum GameKind : int
{
	Survival = 0,
	Terminator = 1,
	Plates = 2,
	Figures = 3,
};
