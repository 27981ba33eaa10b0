using System;
using System.Collections.Generic;

/// <summary>
/// One python on the game board: a chain of python pieces of one type kept in order from head
/// (index 0) to tail, each piece one cell from the one before it. The game twin of EditorPython,
/// with its save format {"t": type name, "m": [{"r", "c"}, ...]}; the pieces themselves are saved
/// with the board's balls.
/// </summary>
public class Python
{
	private IList<ArtefactModel> m_balls;
	private ArtefactType m_type;

	public Python(ArtefactType type)
	{
		m_type = type;
		m_balls = new List<ArtefactModel>();
	}

	public Python() : this(ArtefactType.Python)
	{
	}

	public int Length
	{
		get { return m_balls.Count; }
	}

	public ArtefactModel Head
	{
		get { return m_balls.Count > 0 ? m_balls[0] : null; }
	}

	public bool IsHead(ArtefactModel am)
	{
		return m_balls.Count > 0 && m_balls[0] == am;
	}

	public void Clear()
	{
		m_balls.Clear();
	}

	/// <summary>
	/// Lays a python of the given length on free cells: the head on the first of arrIdxFreeCell
	/// (row * cols + col) from which the body finds room, the body on free cells behind it. Without
	/// room the python stays empty. A colour python has one colour.
	/// </summary>
	public void Create(int length, IList<int> arrIdxFreeCell, BoardData boardData, BoardBalls boardBalls, bool noAutoCollect)
	{
		List<int> cells = new List<int>();
		foreach (int index in arrIdxFreeCell)
		{
			cells.Clear();
			if (FindBody(index, length, cells, boardData, boardBalls))
				break;
		}
		if (cells.Count < length)
			return;

		int cols = boardData.cols;
		int colorType = m_type == ArtefactType.ColorPython ? boardBalls.GetNewColorType(cells[0] / cols, cells[0] % cols, noAutoCollect) : -1;
		for (int i = 0; i < cells.Count; i++)
		{
			int row = cells[i] / cols;
			int col = cells[i] % cols;
			// The head looks away from its body; a python of one looks anywhere.
			Direction dir = ArtefactModel.GetRandomDirection();
			if (cells.Count > 1)
				dir = i == 0 ? DirectionFromTo(cells[1], cells[0], cols) : DirectionFromTo(cells[i], cells[i - 1], cols);
			m_balls.Add(boardBalls.AddArtefact(row, col, m_type, colorType, dir));
		}
		UpdateDirections();
	}

	/// <summary>
	/// Depth-first search for length free cells in a row, each beside the one before it.
	/// </summary>
	private bool FindBody(int index, int length, List<int> cells, BoardData boardData, BoardBalls boardBalls)
	{
		int row = index / boardData.cols;
		int col = index % boardData.cols;
		if (row < 0 || row >= boardData.rows || col < 0 || col >= boardData.cols || cells.Contains(index) ||
			! boardBalls.boardCells.GetCellModel(row, col).IsForMovingArtefact() || boardBalls.GetBallModel(row, col) != null)
		{
			return false;
		}

		cells.Add(index);
		if (cells.Count == length)
			return true;
		if ((row < boardData.rows - 1 && FindBody(index + boardData.cols, length, cells, boardData, boardBalls)) ||
			(row > 0 && FindBody(index - boardData.cols, length, cells, boardData, boardBalls)) ||
			(col < boardData.cols - 1 && FindBody(index + 1, length, cells, boardData, boardBalls)) ||
			(col > 0 && FindBody(index - 1, length, cells, boardData, boardBalls)))
		{
			return true;
		}
		cells.RemoveAt(cells.Count - 1);
		return false;
	}

	private static Direction DirectionFromTo(int from, int to, int cols)
	{
		return DirectionFromTo(from / cols, from % cols, to / cols, to % cols);
	}

	/// <summary>
	/// As EditorPython.DirectionFromTo: columns before rows, Top as the fall-through.
	/// </summary>
	private static Direction DirectionFromTo(int rowFrom, int colFrom, int rowTo, int colTo)
	{
		if (colTo < colFrom)
			return Direction.Left;
		if (colTo > colFrom)
			return Direction.Right;
		if (rowTo < rowFrom)
			return Direction.Bottom;
		return Direction.Top;
	}

	/// <summary>
	/// On a step after a move with no chain the head goes one cell ahead. A piece it can eat there
	/// is eaten (a colour python takes its colour) and the python grows by a piece on the head's old
	/// cell; otherwise the body follows. A head that cannot go ahead turns.
	/// </summary>
	public void StepUpdate(BoardData boardData, BoardBalls boardBalls, bool isPlayerSuccess)
	{
		if (isPlayerSuccess || m_balls.Count == 0)
			return;

		ArtefactModel head = m_balls[0];
		if (! head.CanMoveToDir(head.row, head.col, head.dir, boardData, boardBalls, true))
		{
			ChangeDir();
			UpdateViews();
			return;
		}

		int row = head.row;
		int col = head.col;
		switch (head.dir)
		{
			case Direction.Top: row++; break;
			case Direction.Bottom: row--; break;
			case Direction.Left: col--; break;
			case Direction.Right: col++; break;
		}
		int oldRow = head.row;
		int oldCol = head.col;
		int oldColor = head.colorType;
		Direction oldDirection = head.dir;

		BallModel food = boardBalls.GetBallModel(row, col);
		if (food != null)
		{
			boardBalls.EatBall(food);
			if (food.colorType >= 0 && head.colorType >= 0)
				head.UpdateColorType(food.colorType);
			if (head.view != null)
				(head.view as ArtefactView).AnimateEat();
		}
		head.isSelfMoving = true;
		boardBalls.MoveBallToAnotherCell(head, row, col);

		if (food != null)
		{
			m_balls.Insert(1, boardBalls.AddArtefact(oldRow, oldCol, m_type, oldColor, oldDirection));
		}
		else
		{
			for (int i = 1; i < m_balls.Count; i++)
			{
				ArtefactModel am = m_balls[i];
				int nextRow = am.row;
				int nextCol = am.col;
				boardBalls.MoveBallToAnotherCell(am, oldRow, oldCol);
				oldRow = nextRow;
				oldCol = nextCol;
			}
		}
		UpdateDirections();
		UpdateViews();
	}

	/// <summary>
	/// Turns the head to a random direction that is neither its own nor the one into its body.
	/// </summary>
	private void ChangeDir()
	{
		ArtefactModel head = m_balls[0];
		Direction bodyDirection = m_balls.Count > 1 ? ArtefactModel.GetOppositeDirection(m_balls[1].dir) : head.dir;
		head.UpdateDirection(ArtefactModel.GetRandomDirectionExclude(head.dir, bodyDirection));
		if (m_balls.Count == 1)
			head.UpdateBackDirection(head.dir);
	}

	/// <summary>
	/// Each piece looks at the one before it and its back at the one after it; the tail's back
	/// looks where it looks.
	/// </summary>
	private void UpdateDirections()
	{
		for (int i = m_balls.Count - 1; i >= 1; i--)
		{
			m_balls[i].UpdateDirection(DirectionFromTo(m_balls[i].row, m_balls[i].col, m_balls[i - 1].row, m_balls[i - 1].col));
			m_balls[i - 1].UpdateBackDirection(DirectionFromTo(m_balls[i - 1].row, m_balls[i - 1].col, m_balls[i].row, m_balls[i].col));
		}
		if (m_balls.Count > 0)
		{
			ArtefactModel tail = m_balls[m_balls.Count - 1];
			tail.UpdateBackDirection(tail.dir);
		}
	}

	private void UpdateViews()
	{
		foreach (ArtefactModel am in m_balls)
		{
			if (am.view != null)
				am.view.ModelChanged();
		}
	}

	/// <summary>
	/// Drops the pieces removed from the board; the pieces behind a gap close up towards the head,
	/// as in EditorPython.DeleteMarked.
	/// </summary>
	public void RemoveAllDeleted(BoardData boardData, BoardBalls boardBalls)
	{
		IList<ArtefactModel> oldBalls = new List<ArtefactModel>(m_balls);
		for (int i = m_balls.Count - 1; i >= 0; i--)
		{
			if (m_balls[i].deleted)
				m_balls.RemoveAt(i);
		}
		if (m_balls.Count == oldBalls.Count || m_balls.Count == 0)
			return;

		int firstNotDeleted = 0;
		while (oldBalls[firstNotDeleted].deleted)
			firstNotDeleted++;
		// From the tail on, so a piece moves only into a cell the piece before it leaves.
		for (int i = m_balls.Count - 1; i >= 0; i--)
		{
			ArtefactModel am = m_balls[i];
			ArtefactModel amRef = oldBalls[i + firstNotDeleted];
			if (am != amRef)
				boardBalls.MoveBallToAnotherCell(am, amRef.row, amRef.col);
		}
		UpdateDirections();
		UpdateViews();
	}

	public IDictionary<string, object> ToDict()
	{
		List<object> lst = new List<object>();
		foreach (ArtefactModel am in m_balls)
		{
			IDictionary<string, object> dict = new Dictionary<string, object>();
			dict["r"] = am.row;
			dict["c"] = am.col;
			lst.Add(dict);
		}

		IDictionary<string, object> result = new Dictionary<string, object>();
		result["t"] = m_type.ToString();
		result["m"] = lst;
		return result;
	}

	/// <summary>
	/// Each listed cell must already hold a python piece of the type, each beside the one before;
	/// otherwise this throws and the python stays empty.
	/// </summary>
	public void FromDict(BoardBalls boardBalls, IDictionary<string, object> dict)
	{
		m_balls.Clear();
		m_type = Helper.ToEnum<ArtefactType>(dict["t"].ToString());
		foreach (object o in (IList<object>)dict["m"])
		{
			IDictionary<string, object> dictM = o as IDictionary<string, object>;
			ArtefactModel am = boardBalls.GetBallModel(Helper.ToInt(dictM["r"]), Helper.ToInt(dictM["c"])) as ArtefactModel;
			ArtefactModel prev = m_balls.Count > 0 ? m_balls[m_balls.Count - 1] : null;
			if (am == null || am.type != m_type ||
				(prev != null && Math.Abs(am.row - prev.row) + Math.Abs(am.col - prev.col) != 1))
			{
				m_balls.Clear();
				throw new Exception("python not linked");
			}
			m_balls.Add(am);
		}
		UpdateDirections();
	}
}
