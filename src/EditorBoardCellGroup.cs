using System.Collections.Generic;

/// <summary>
/// The active cells of one row or column that share a move direction and slide together (EditorBoardCells.MoveCells).
/// Reset and Next give the cells leading one first, so each one steps into the hole ahead of it.
/// </summary>
public class EditorBoardCellGroup
{
	IList<EditorCellModel> m_cells = new List<EditorCellModel>();
	List<EditorCellModel> m_order = new List<EditorCellModel>();
	Direction m_direction = Direction.None;
	bool m_moveBack;
	int m_next;

	public void Add(EditorCellModel cellModel)
	{
		if (m_cells.Count == 0)
			m_direction = cellModel.direction;
		m_cells.Add(cellModel);
	}

	public void CleanUp()
	{
		m_cells.Clear();
		m_order.Clear();
	}

	/// <summary>
	/// Set for MoveCellsBack: the group moves against its arrows.
	/// </summary>
	public bool moveBack
	{
		set { m_moveBack = value; }
	}

	public Direction currentMoveDirection
	{
		get { return m_moveBack ? ArtefactModel.GetOppositeDirection(m_direction) : m_direction; }
	}

	/// <summary>
	/// Every cell must have, one step ahead, a hole inside the board or a cell of this group (which moves first).
	/// </summary>
	public bool CanMove(EditorBoardCells boardCells)
	{
		foreach (var cm in m_cells)
		{
			int row, col;
			GetNext(cm, out row, out col);
			if (row < 0 || row >= boardCells.rows || col < 0 || col >= boardCells.cols)
				return false;

			EditorCellModel next = boardCells.GetCellModel(row, col);
			if (!next.IsHole() && !m_cells.Contains(next))
				return false;
		}
		return m_cells.Count > 0;
	}

	/// <summary>
	/// A blocked group turns round: its arrows point the other way (redrawn when updateView is set).
	/// </summary>
	public void FlipDirection(EditorBoardCells boardCells, bool updateView)
	{
		m_direction = ArtefactModel.GetOppositeDirection(m_direction);
		foreach (var cm in m_cells)
		{
			cm.direction = m_direction;
			if (updateView)
				boardCells.GetCell(cm.row, cm.col).ModelChanged();
		}
	}

	public void Reset()
	{
		Direction dir = currentMoveDirection;
		m_order.Clear();
		m_order.AddRange(m_cells);
		// Along Top or Right the highest row or column leads.
		m_order.Sort((a, b) => (a.row - b.row) + (a.col - b.col));
		if (dir == Direction.Top || dir == Direction.Right)
			m_order.Reverse();
		m_next = 0;
	}

	public EditorCellModel Next()
	{
		return m_next < m_order.Count ? m_order[m_next++] : null;
	}

	void GetNext(EditorCellModel cm, out int row, out int col)
	{
		Direction dir = currentMoveDirection;
		row = cm.row + (dir == Direction.Top ? 1 : dir == Direction.Bottom ? -1 : 0);
		col = cm.col + (dir == Direction.Right ? 1 : dir == Direction.Left ? -1 : 0);
	}
}
