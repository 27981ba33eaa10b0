/*
 * Holds a settable active flag and an offset that the constructor fixes at 1 and nothing here
 * changes.
 */
using UnityEngine;

public class CellSwirl
{
    private bool m_active;
    private int m_offset;

    public CellSwirl()
    {
        m_offset = 1;
    }

    public bool active
    {
        get
        {
            return m_active;
        }
        set
        {
            m_active = value;
        }
    }

    public int offset
    {
        get
        {
            return m_offset;
        }
    }
}
