/// <summary>
/// Why a level was lost; Unknown until the game ends.
/// </summary>
public enum LooseReason
{
	Unknown,
	NoMoves,
	NoSpace
}
