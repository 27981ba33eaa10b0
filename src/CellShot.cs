/*
 * Stores four direction flags (up, right, down, left) packed into one int, one bit each. Build
 * replaces the whole set, Toggle flips only the named bits, and the is* getters and directions
 * read single bits back out.
 */
using UnityEngine;

public class CellShot
{
    /// <summary>
    /// The values 1, 2, 4 and 8 are distinct powers of two, so any mix of directions fits in the
    /// low four bits without overlap.
    /// </summary>
    private const int UP = 0x1;
    private const int RIGHT = 0x2;
    private const int DOWN = 0x4;
    private const int LEFT = 0x8;

    private int m_cellShotModel;

    /// <summary>
    /// The setter stores the raw int unmasked, so bits above the low four are kept but ignored by
    /// every getter.
    /// </summary>
    public int model
    {
        get
        {
            return m_cellShotModel;
        }
        set
        {
            m_cellShotModel = value;
        }
    }

    /// <summary>
    /// XOR flips each chosen bit; e.g. model 5 (up+down) with Toggle(true, false, true, false)
    /// becomes 0, and the same call again restores 5.
    /// </summary>
    public void Toggle(bool up, bool right, bool down, bool left)
    {
        if (up)
        {
            m_cellShotModel ^= UP;
        }
        if (right)
        {
            m_cellShotModel ^= RIGHT;
        }
        if (down)
        {
            m_cellShotModel ^= DOWN;
        }
        if (left)
        {
            m_cellShotModel ^= LEFT;
        }
    }

    /// <summary>
    /// Clears the model first, so unchosen directions end up off; e.g. Build(true, true, false,
    /// false) gives 3.
    /// </summary>
    public void Build(bool up, bool right, bool down, bool left)
    {
        m_cellShotModel = 0;
        if (up)
        {
            m_cellShotModel |= UP;
        }
        if (right)
        {
            m_cellShotModel |= RIGHT;
        }
        if (down)
        {
            m_cellShotModel |= DOWN;
        }
        if (left)
        {
            m_cellShotModel |= LEFT;
        }
    }

    public bool isUp
    {
        get
        {
            return (m_cellShotModel & UP) == UP;
        }
    }

    public bool isRight
    {
        get
        {
            return (m_cellShotModel & RIGHT) == RIGHT;
        }
    }

    public bool isDown
    {
        get
        {
            return (m_cellShotModel & DOWN) == DOWN;
        }
    }

    public bool isLeft
    {
        get
        {
            return (m_cellShotModel & LEFT) == LEFT;
        }
    }

    /// <summary>
    /// Returns a new array on each call, ordered up, right, down, left to match the bit order.
    /// </summary>
    public bool[] directions
    {
        get
        {
            return new bool[] {isUp, isRight, isDown, isLeft};
        }
    }
}
