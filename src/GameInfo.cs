/// <summary>
/// Information about the game that CommonSpace keeps for the whole run; no part of the game reads anything from it yet.
/// </summary>
public class GameInfo
{
}
