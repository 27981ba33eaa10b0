/// <summary>
/// Five int-backed values, BALL at 0 through BALL_WARRIOR_ANIM at 4, in declaration order.
/// </summary>
public enum FactoryType : int
{
    BALL = 0,
    BALL_DWELLER_STATIC,
    BALL_DWELLER_ANIM,
    BALL_WARRIOR_STATIC,
    BALL_WARRIOR_ANIM,
}
