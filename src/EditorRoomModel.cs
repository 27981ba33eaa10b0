/*
 * Holds one board cell's row, column and left and bottom wall values, together with the optional
 * wall views that show them. Walls are edited through those views, which write back into these
 * values. CleanUp destroys the views' game objects.
 */
using UnityEngine;

public class EditorRoomModel
{
    //fields
    //positions
    protected int m_row;
    protected int m_col;
    //internals
    protected int m_leftWall;
    protected int m_bottomWall;
    //references
    protected EditorWallView m_leftWallView;
    protected EditorWallView m_bottomWallView;

    //construct
    public EditorRoomModel()
    {
    }

    /// <summary>
    /// Wall values are stored as given; the wall views treat zero as no wall.
    /// </summary>
    public EditorRoomModel(int row, int col, int leftWall, int bottomWall)
    {
        m_row = row;
        m_col = col;
        m_leftWall = leftWall;
        m_bottomWall = bottomWall;
    }

    /// <summary>
    /// Copies position and wall values only; the copy has no wall views.
    /// </summary>
    public EditorRoomModel Clone()
    {
        return new EditorRoomModel(m_row, m_col, m_leftWall, m_bottomWall);
    }

    //properties
    public int row
    {
        get
        {
            return m_row;
        }
    }

    public int col
    {
        get
        {
            return m_col;
        }
    }

    public int leftWall
    {
        get
        {
            return m_leftWall;
        }
        set
        {
            m_leftWall = value;
        }
    }

    public int bottomWall
    {
        get
        {
            return m_bottomWall;
        }
        set
        {
            m_bottomWall = value;
        }
    }

    public EditorWallView leftWallView
    {
        get
        {
            return m_leftWallView;
        }
        set
        {
            m_leftWallView = value;
        }
    }

    public EditorWallView bottomWallView
    {
        get
        {
            return m_bottomWallView;
        }
        set
        {
            m_bottomWallView = value;
        }
    }

    //interface

    public void EnableWallSelection(bool enable)
    {
        // Switches each present wall view's collider on or off, which decides whether it receives
        // mouse events.
        if (m_leftWallView != null)
        {
            m_leftWallView.SetEditMode(enable);
        }
        if (m_bottomWallView != null)
        {
            m_bottomWallView.SetEditMode(enable);
        }
    }

    /// <summary>
    /// Destroys each wall view's game object and clears the reference, so repeated calls do
    /// nothing.
    /// </summary>
    public void CleanUp()
    {
        if (m_leftWallView != null)
        {
            GameObject.Destroy(m_leftWallView.gameObject);
            m_leftWallView = null;
        }
        if (m_bottomWallView != null)
        {
            GameObject.Destroy(m_bottomWallView.gameObject);
            m_bottomWallView = null;
        }
    }
}
