/// <summary>
/// Twenty-one values numbered from I3 at 0; each name ends in a digit from 3 to 7.
/// </summary>
public enum FType
{
    I3 = 0,
    L3,
    I4,
    L4,
    T4,
    S4,
    O4,
    L5,
    T5,
    F5,
    S5,
    C5,
    P5,
    W5,
    Y6,
    T6,
    J6,
    P6,
    H7,
    U7,
    O7
}
