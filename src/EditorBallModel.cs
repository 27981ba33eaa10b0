using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A ball or a piece (an ArtefactType) on the tutorial editor's board: the editor twin of BallModel and
/// ArtefactModel. It knows its board, so a move keeps the board's grid in step, and it places its own view.
/// Saved as BallModel/ArtefactModel.ToDict save it ("r", "c", "ct"; a piece also "at", "nct", "dir").
/// </summary>
public class EditorBallModel
{
	public const float MARKED_SCALE = 0.7f;

	EditorBoardBalls m_boardBalls;
	int m_row;
	int m_col;
	bool m_isArtefact;
	ArtefactType m_type;
	int m_colorType;
	int m_nextColorType = -1;
	Direction m_direction = Direction.Top;
	Direction m_backDirection = Direction.Top;
	bool m_marked;
	Transform m_view;

	public EditorBallModel(EditorBoardBalls boardBalls, int row, int col, int colorType)
	{
		m_boardBalls = boardBalls;
		m_row = row;
		m_col = col;
		m_colorType = colorType;
	}

	public EditorBallModel(EditorBoardBalls boardBalls, int row, int col, ArtefactType type, int colorType)
		: this(boardBalls, row, col, colorType)
	{
		m_isArtefact = true;
		m_type = type;
	}

	public int row { get { return m_row; } }
	public int col { get { return m_col; } }
	public bool isArtefact { get { return m_isArtefact; } }
	public ArtefactType type { get { return m_type; } }
	public bool isPython { get { return m_isArtefact && (m_type == ArtefactType.Python || m_type == ArtefactType.ColorPython); } }
	public bool hasColorType { get { return !m_isArtefact || ArtefactModel.HasColorType(m_type); } }
	public bool hasNextColorType { get { return m_isArtefact && ArtefactModel.HasNextColorType(m_type); } }
	public bool hasDirection { get { return m_isArtefact && ArtefactModel.HasDirection(m_type); } }
	public bool hasHorizontalDirection { get { return m_isArtefact && ArtefactModel.HasHorizontalDirection(m_type); } }
	public int colorType { get { return m_colorType; } set { m_colorType = value; } }
	public int nextColorType { get { return m_nextColorType; } set { m_nextColorType = value; } }
	public Direction direction { get { return m_direction; } set { m_direction = value; } }
	public Direction backDirection { get { return m_backDirection; } set { m_backDirection = value; } }
	public bool marked { get { return m_marked; } set { m_marked = value; } }
	public Transform view { get { return m_view; } set { m_view = value; } }

	/// <summary>
	/// How many colours the Colors tool can paint: the colour, and the next colour of a mutable.
	/// </summary>
	public int colorCount
	{
		get { return (hasColorType ? 1 : 0) + (hasNextColorType ? 1 : 0); }
	}

	/// <summary>
	/// The view stands on its cell, turned to its direction (a python piece's first child to its back direction),
	/// smaller while marked, in its colour.
	/// </summary>
	public void UpdateView()
	{
		if (m_view == null)
			return;

		Vector3 p = m_boardBalls.boardCells.GetLocalPosition(m_row, m_col);
		p.z = EditorBoardBalls.LAYER_BALL;
		m_view.localPosition = p;
		m_view.localEulerAngles = new Vector3(0.0f, 0.0f, hasDirection || hasHorizontalDirection ? -90.0f * (int)m_direction : 0.0f);
		if (isPython && m_view.childCount > 0)
			m_view.GetChild(0).localEulerAngles = new Vector3(0.0f, 0.0f, -90.0f * ((int)m_backDirection - (int)m_direction));
		m_view.localScale = Vector3.one * (m_marked ? MARKED_SCALE : 1.0f);
		if (m_colorType >= 0 && m_view.renderer != null)
			m_view.renderer.material.color = BallColors.ColorByType(m_colorType);
	}

	/// <summary>
	/// The model goes to another cell of the board's grid; its view follows on UpdateView.
	/// </summary>
	public void UpdatePosition(int row, int col)
	{
		m_boardBalls.MoveBallToAnotherCell(this, row, col);
		m_row = row;
		m_col = col;
	}

	public void MoveByHand(int row, int col)
	{
		UpdatePosition(row, col);
		UpdateView();
	}

	/// <summary>
	/// The cell must be on the board, a cell (not a hole) with no flag, empty or holding a piece this one eats (when
	/// eatBalls), with no wall on the way.
	/// </summary>
	public bool CanMoveFromTo(int oldRow, int row, int oldCol, int col, bool eatBalls)
	{
		EditorBoardCells cells = m_boardBalls.boardCells;
		if (row < 0 || row >= cells.rows || col < 0 || col >= cells.cols)
			return false;

		EditorCellModel cell = cells.GetCellModel(row, col);
		if (cell.IsHole() || cell.flag != 0)
			return false;

		EditorBallModel bm = m_boardBalls.GetBallModel(row, col);
		if (bm != null && (!eatBalls || !CanEat(bm)))
			return false;

		// The left wall of a cell stands between it and the cell on its left, the bottom wall between it and the cell below.
		for (int c = Mathf.Min(oldCol, col) + 1; c <= Mathf.Max(oldCol, col); c++)
		{
			if (cells.GetRoomModel(row, c).leftWall != 0)
				return false;
		}
		for (int r = Mathf.Min(oldRow, row) + 1; r <= Mathf.Max(oldRow, row); r++)
		{
			if (cells.GetRoomModel(r, col).bottomWall != 0)
				return false;
		}
		return true;
	}

	/// <summary>
	/// Plain balls are food for every mover; pythons eat only python food.
	/// </summary>
	bool CanEat(EditorBallModel bm)
	{
		if (!bm.m_isArtefact)
			return true;
		return isPython ? ArtefactModel.IsPythonFood(bm.m_type) : ArtefactModel.IsFood(bm.m_type);
	}

	public IDictionary<string, object> ToDict()
	{
		IDictionary<string, object> dict = new Dictionary<string, object>();
		dict["r"] = m_row;
		dict["c"] = m_col;
		dict["ct"] = m_colorType;
		if (m_isArtefact)
		{
			dict["at"] = m_type.ToString();
			if (m_nextColorType >= 0)
				dict["nct"] = m_nextColorType;
			if (m_direction != Direction.Top)
				dict["dir"] = m_direction.ToString();
		}
		return dict;
	}
}
