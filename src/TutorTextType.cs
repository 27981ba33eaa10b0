/// <summary>
/// Slots of a tutorial step's text; the names are the keys in the tutorial file.
/// </summary>
public enum TutorTextType
{
	Step,
	Info,
	Source,
	Target
}
