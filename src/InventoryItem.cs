using System.Collections.Generic;

/// <summary>
/// One booster with its count. A sub-booster (a colour of Brush) has no count of its own: it shares its parent's, and
/// using it uses the parent's. Virtual boosters (given for the level being played) are counted with the others and
/// used first.
/// </summary>
public class InventoryItem
{
    private InventoryType m_type;
    private InventoryItem m_parent;
    private IList<InventoryItem> m_subInventoryItems;
    private int m_count;
    private int m_virtualCount;
    private int m_colorType;

    public InventoryItem(InventoryType type, InventoryItem parent)
    {
        m_type = type;
        m_parent = parent;
        if (parent != null)
        {
            if (parent.m_subInventoryItems == null)
            {
                parent.m_subInventoryItems = new List<InventoryItem>();
            }
            parent.m_subInventoryItems.Add(this);
            // Brush1..Brush8 paint the ball colours 0..7; Brush paints the colour last chosen, the first one at the start.
            m_colorType = type - InventoryType.Brush1;
            parent.m_colorType = 0;
        }
    }

    public InventoryType type
    {
        get
        {
            return m_type;
        }
    }

    public int count
    {
        get
        {
            return m_parent != null ? m_parent.count : m_count + m_virtualCount;
        }
    }

    public int virtualCount
    {
        get
        {
            return m_virtualCount;
        }
    }

    public string label
    {
        get
        {
            return CommonSpace.instance.goods.GetBoosterName(m_type);
        }
    }

    public bool isRecolor
    {
        get
        {
            return m_type == InventoryType.Brush || GetParentType() == InventoryType.Brush;
        }
    }

    public int colorType
    {
        get
        {
            return m_colorType;
        }
    }

    public BallModel.BallModifier? ballModifier
    {
        get
        {
            if (m_type == InventoryType.Invisibility)
            {
                return BallModel.BallModifier.Invisibility;
            }
            return null;
        }
    }

    /// <summary>
    /// The sub-boosters chosen in a sub-panel; null for a booster without them.
    /// </summary>
    public IList<InventoryItem> subInventoryItems
    {
        get
        {
            return m_subInventoryItems;
        }
    }

    public InventoryType? GetParentType()
    {
        if (m_parent != null)
        {
            return m_parent.type;
        }
        return null;
    }

    /// <summary>
    /// The parent takes on what the chosen sub-booster does (for Brush: the colour it paints).
    /// </summary>
    public void UpdateFromSubInventory(InventoryItem item)
    {
        m_colorType = item.colorType;
    }

    /// <summary>
    /// Uses one booster, a virtual one first; a count at 0 stays 0. The bar hears of the new count (CountChanged).
    /// </summary>
    public void UseOne()
    {
        if (m_parent != null)
        {
            m_parent.UseOne();
        }
        else if (m_virtualCount > 0)
        {
            m_virtualCount--;
        }
        else if (m_count > 0)
        {
            m_count--;
        }
        Inventory.instance.EventCountChanged(m_type);
    }

    public void Add(int count, bool isVirtual)
    {
        if (m_parent != null)
        {
            m_parent.Add(count, isVirtual);
        }
        else if (isVirtual)
        {
            m_virtualCount += count;
        }
        else
        {
            m_count += count;
        }
    }

    public void SetCounts(int count, int virtualCount)
    {
        m_count = count;
        m_virtualCount = virtualCount;
    }
}
