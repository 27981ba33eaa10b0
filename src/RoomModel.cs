/*
 * Holds one grid cell's row and column, its left and bottom wall values, and the scene objects
 * that draw those walls. The row and column are fixed at construction, while the walls and views
 * can be changed.
 */
using UnityEngine;

public class RoomModel
{
	/// <summary>
	/// A wall value of 0 is the Free case.
	/// </summary>
	public static class WallType { public const int Free = 0; }
	public RoomModel(int row, int col, int leftWall, int bottomWall)
	{
		m_row = row;
		m_col = col;
		m_leftWall = leftWall;
		m_bottomWall = bottomWall;
	}
	
	public RoomModel(EditorRoomModel eRoomModel)
		:this(eRoomModel.row, eRoomModel.col, eRoomModel.leftWall, eRoomModel.bottomWall)
	{
	}

	public int row
	{
		get { return m_row; }
	}
	public int col
	{
		get { return m_col; }
	}
	public int leftWall
	{
		get { return m_leftWall; }
		set { m_leftWall = value; }
	}
	public int bottomWall
	{
		get { return m_bottomWall; }
		set { m_bottomWall = value; }
	}
	public GameObject leftWallView
	{
		get { return m_leftWallView; }
		set { m_leftWallView = value; }
	}
	public GameObject bottomWallView
	{
		get { return m_bottomWallView; }
		set { m_bottomWallView = value; }
	}

	/// <summary>
	/// Destroys each wall view that exists and sets it to null, so a second call does nothing.
	/// </summary>
	public void CleanUp()
	{
		if (m_leftWallView != null)
		{
			GameObject.Destroy(m_leftWallView);
			m_leftWallView = null;
		}
		if (m_bottomWallView != null)
		{
			GameObject.Destroy(m_bottomWallView);
			m_bottomWallView = null;
		}
	}

	protected int m_row;
	protected int m_col;
	protected int m_leftWall;
	protected int m_bottomWall;
	protected GameObject m_leftWallView = null;
	protected GameObject m_bottomWallView = null;
}
