/// <summary>
/// Input state of the map drum; StartRoll is the default, waiting for a touch.
/// </summary>
public enum MapState
{
	StartRoll,
	Roll,
	Tap,
	OpenLevel,
	EditCheckPointMenu,
	Disabled,
	AnimateToCurrent,
	AutoRotation,
	ShowLevelProgress
}
