/// <summary>
/// Five animation choices, None through RotateZ, with explicit values 0 to 4.
/// </summary>
public enum CoinAnimationType
{
    None = 0,
    Rotate = 1,
    RotateRandom = 2,
    Shake = 3,
    RotateZ = 4,
}
