/// <summary>
/// Substring test with a choice of ignoring case, for the level filters.
/// </summary>
public static class StringContains
{
	public static bool Contains(this string text, string value, bool ignoreCase)
	{
		return text.IndexOf(value, ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal) >= 0;
	}
}
