/// <summary>
/// Int-backed enum with three values: None (0), Big (1) and Sequence (2).
/// </summary>
public enum ComboType : int
{
    None = 0,
    Big = 1,
    Sequence = 2,
}
