/// <summary>
/// Static class exposing a single compile-time VERSION string constant to callers.
/// </summary>
public static class CurrentBundleVersion
{
    public const string VERSION = "3.2.1";
}
