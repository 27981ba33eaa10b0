/// <summary>
/// One entry of a cumulative weight table: the running sum of weights up to and including this booster (null: no
/// booster).
/// </summary>
public class InventoryProbability
{
    private float m_probability;
    private InventoryType? m_type;

    public InventoryProbability(float probability, InventoryType? type)
    {
        m_probability = probability;
        m_type = type;
    }

    public float probability
    {
        get
        {
            return m_probability;
        }
    }

    public InventoryType? type
    {
        get
        {
            return m_type;
        }
    }
}
