/// <summary>
/// The music track MusicManager plays; Silence is the default, so nothing plays until a state is set.
/// </summary>
public enum MusicState
{
	Silence,
	Game,
	Intro,
	Win,
	Loose
}
