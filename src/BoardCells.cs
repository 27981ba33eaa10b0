using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Owns the game board's cell views, their room models (left and bottom walls) and fixed slot
/// positions, all indexed row-major as row * cols + col with row 0 at the bottom; the touch state
/// every CellView shares; the drag, hint and tutorial paths; the slides of the arrow cells.
/// </summary>
public class BoardCells : MonoBehaviour
{
	/// <summary>
	/// Below GameController.WAIT_MOVE_CELLS_DURATION, so the cells stand still when chains are
	/// checked again.
	/// </summary>
	private const float MOVE_CELL_TIME = 0.4f;

	public CellView prefabCell;
	public GameObject prefabWall;
	public GameObject prefabDragHighlight;
	public PathRenderer prefabPath;
	public CellObjectSystem cellObjectSystem;

	public float space = 0.1f;
	public float margin = 0.2f;
	public int ambientCols = 9;

	IList<CellView> m_cells;
	IList<RoomModel> m_roomModels;
	IList<Vector3> m_localPositions;

	/// <summary>
	/// Each group holds active cells in one row or column that share a direction and slide
	/// together; the models travel with their views, so a group stays the same after a slide.
	/// </summary>
	IList<List<CellModel>> m_movingCellGroups;

	BoardData m_level;
	float m_ambientSize;
	bool m_hasFlagsAndPlates;

	GameObject m_dragHighlight;
	PathRenderer m_dragPath;
	PathRenderer m_hintPath;
	PathRenderer m_sourceTargetPath;

	void Awake()
	{
		m_cells = new List<CellView>();
		m_roomModels = new List<RoomModel>();
		m_localPositions = new List<Vector3>();
		m_movingCellGroups = new List<List<CellModel>>();

		if (prefabDragHighlight != null)
		{
			m_dragHighlight = Instantiate(prefabDragHighlight) as GameObject;
			m_dragHighlight.transform.parent = transform;
			m_dragHighlight.SetActive(false);
		}

		if (prefabPath != null)
		{
			m_dragPath = CreatePathRenderer();
			m_hintPath = CreatePathRenderer();
			m_sourceTargetPath = CreatePathRenderer();
		}
	}

	PathRenderer CreatePathRenderer()
	{
		PathRenderer path = Instantiate(prefabPath) as PathRenderer;
		path.transform.parent = transform;
		return path;
	}

	// touch state shared by all cell views
	public bool isTouchedCellViewSelected
	{
		get;
		set;
	}

	public CellView touchedCellView
	{
		get;
		set;
	}

	public CellView draggedCellView
	{
		get;
		set;
	}

	public bool isDropHandled
	{
		get;
		set;
	}

	public GameObject dragHighlight
	{
		get { return m_dragHighlight; }
	}

	/// <summary>
	/// Width of the square the board needs, for GameController.PositionBoard.
	/// </summary>
	public float ambientSize
	{
		get { return m_ambientSize; }
	}

	/// <summary>
	/// Half the board width: CellView.SmartXCoord spreads a dragged ball by x / halfDist.
	/// </summary>
	public float halfDist
	{
		get { return m_ambientSize * 0.5f; }
	}

	public int fireCellCount
	{
		get
		{
			int count = 0;
			foreach (CellView cell in m_cells)
			{
				if (cell.model.IsActive() && cell.model.isBurning)
					++count;
			}
			return count;
		}
	}

	public CellObjectSystem GetCellObjectSystem()
	{
		return cellObjectSystem;
	}

	public bool IsCellsExist()
	{
		return m_cells != null && m_cells.Count > 0;
	}

	public CellView GetCell(int row, int col)
	{
		// No bounds check, so row and col must lie inside the level or the list indexer throws.
		return m_cells[row * m_level.cols + col];
	}

	public CellModel GetCellModel(int row, int col)
	{
		return m_cells[row * m_level.cols + col].model;
	}

	public RoomModel GetRoomModel(int row, int col)
	{
		return m_roomModels[row * m_level.cols + col];
	}

	public Vector3 GetLocalPosition(int row, int col)
	{
		return m_localPositions[row * m_level.cols + col];
	}

	public Vector3 GetPosition(int row, int col)
	{
		return transform.position + m_localPositions[row * m_level.cols + col];
	}

	/// <summary>
	/// The up to 8 cells around (row, col) inside the board, holes included: the bomb's 3x3 area.
	/// </summary>
	public IEnumerable<CellView> GetAdjacentCellViews(int row, int col)
	{
		List<CellView> cells = new List<CellView>();
		for (int i = row - 1; i <= row + 1; i++)
		{
			for (int j = col - 1; j <= col + 1; j++)
			{
				if ((i != row || j != col) && i >= 0 && i < m_level.rows && j >= 0 && j < m_level.cols)
					cells.Add(GetCell(i, j));
			}
		}
		return cells;
	}

	void Clear()
	{
		m_movingCellGroups.Clear();
		m_localPositions.Clear();
		foreach (CellView cell in m_cells)
		{
			cell.transform.parent = null;
			Destroy(cell.gameObject);
		}
		m_cells.Clear();
		foreach (RoomModel room in m_roomModels)
			room.CleanUp();
		m_roomModels.Clear();

		isTouchedCellViewSelected = false;
		touchedCellView = null;
		draggedCellView = null;
		isDropHandled = true;
		HideDragHighlight();
		if (m_dragPath != null)
		{
			m_dragPath.CleanUp();
			m_hintPath.CleanUp();
			m_sourceTargetPath.CleanUp();
		}
	}

	/// <summary>
	/// Builds the board of GameController.boardData: a CellModel, CellView and RoomModel per cell
	/// and a wall view per wall, then puts the level's flags, plates and swirls on the cells.
	/// </summary>
	public void Create()
	{
		Clear();

		m_level = CommonSpace.instance.gameController.boardData;
		m_hasFlagsAndPlates = false;

		float cellWidth = prefabCell.width;
		float cellHeight = prefabCell.height;

		// Board extent is cells plus gaps plus both margins; the largest of the ambient, width and
		// height extents is the square that covers the whole board.
		m_ambientSize = cellWidth*ambientCols + space*(ambientCols-1) + margin*2;
		float colsSize = cellWidth*m_level.cols + space*(m_level.cols-1) + margin*2;
		float rowsSize = cellHeight*m_level.rows + space*(m_level.rows-1) + margin*2;
		m_ambientSize = Mathf.Max(m_ambientSize, Mathf.Max(colsSize, rowsSize));

		for (int i=0; i<m_level.rows; i++)
		{
			for (int j=0; j<m_level.cols; j++)
			{
				CellModel cellModel = new CellModel(m_level.GetCell(i, j));
				RoomModel roomModel = new RoomModel(m_level.GetRoom(i, j));
				m_roomModels.Add(roomModel);

				// Centred on the board origin on both axes, as in the editor.
				Vector3 localPosition = new Vector3(j*(cellWidth+space) + margin - (colsSize-cellWidth)*0.5f,
					i*(cellHeight+space) + margin - (rowsSize-cellHeight)*0.5f, 0);
				m_localPositions.Add(localPosition);
				m_cells.Add(CreateCellView(cellModel, localPosition));

				// Walls sit halfway between neighbours; only walls that are there get a view.
				if (j > 0 && roomModel.leftWall != RoomModel.WallType.Free)
				{
					roomModel.leftWallView = CreateWallView(localPosition + new Vector3(-(cellWidth+space)*0.5f, 0, 0), 0);
				}
				if (i > 0 && roomModel.bottomWall != RoomModel.WallType.Free)
				{
					roomModel.bottomWallView = CreateWallView(localPosition + new Vector3(0, -(cellHeight+space)*0.5f, 0), 90);
				}
			}
		}

		InitMovingGroups();
		InitFlagsAndPlates();

		// In portrait the view height is scaled so the board width fits, with an aspect of at
		// least 16:9.
		if (Screen.width < Screen.height)
		{
			Camera.main.orthographicSize = 0.5f * m_ambientSize * Mathf.Max(16f / 9, (float)Screen.height / Screen.width);
		}
	}

	CellView CreateCellView(CellModel cellModel, Vector3 localPosition)
	{
		CellView cell = Instantiate(prefabCell) as CellView;
		cell.transform.parent = transform;
		cell.transform.localPosition = localPosition;
		cell.SetModel(cellModel);
		return cell;
	}

	GameObject CreateWallView(Vector3 localPosition, float angle)
	{
		if (prefabWall == null)
			return null;

		GameObject wall = Instantiate(prefabWall) as GameObject;
		wall.transform.parent = transform;
		wall.transform.Rotate(Vector3.forward, angle);
		wall.transform.localPosition = localPosition;
		return wall;
	}

	/// <summary>
	/// The first call after Create puts the level's flags, plates and swirls on the cells
	/// (CellModel's constructor leaves them out); a board FromDict restored keeps the saved ones.
	/// Every call redraws the cells.
	/// </summary>
	public void InitFlagsAndPlates()
	{
		foreach (CellView cell in m_cells)
		{
			if (! m_hasFlagsAndPlates)
			{
				EditorCellModel eCellModel = m_level.GetCell(cell.model.row, cell.model.col);
				cell.model.flag = eCellModel.flag != 0;
				cell.model.plate = eCellModel.plate != 0;
				cell.model.cellSwirl.active = eCellModel.cellSwirl.active;
			}
			cell.ModelChanged();
		}
		m_hasFlagsAndPlates = true;
	}

	/// <summary>
	/// Puts new plates on the board until it holds lastPlates, the plates still to collect: on free
	/// plate spawn points, or on any cell free for a ball when the board has no plate spawn point.
	/// </summary>
	public void EmitPlates(int lastPlates)
	{
		int plates = 0;
		bool hasPlateSpawnPoint = false;
		List<CellView> spawnCells = new List<CellView>();
		List<CellView> freeCells = new List<CellView>();
		foreach (CellView cell in m_cells)
		{
			CellModel cm = cell.model;
			if (cm.spawnPoint == CellModel.PLATE_SPAWN_POINT && cm.IsActive())
				hasPlateSpawnPoint = true;
			if (cm.plate)
				++plates;
			else if (cm.IsForNewBall(CellModel.PLATE_SPAWN_POINT))
				spawnCells.Add(cell);
			else if (cm.IsForNewBall(CellModel.FREE_SPAWN_POINT))
				freeCells.Add(cell);
		}

		List<CellView> cells = spawnCells;
		if (! hasPlateSpawnPoint)
		{
			cells = freeCells;
		}

		for (; plates < lastPlates && cells.Count > 0; ++plates)
		{
			int index = Random.Range(0, cells.Count);
			CellView cell = cells[index];
			cells.RemoveAt(index);
			cell.model.plate = true;
			cell.ModelChanged();
		}
	}

	// paths

	public void ShowDragPathFromTo(BoardBalls boardBalls, CellModel from, CellModel to)
	{
		ShowPath(m_dragPath, boardBalls, from, to, true);
	}

	public void HideDragPath()
	{
		if (m_dragPath != null)
			m_dragPath.HidePath(true);
	}

	public void HideDragHighlight()
	{
		if (m_dragHighlight != null)
			m_dragHighlight.SetActive(false);
	}

	public void ShowHintPathFromTo(BoardBalls boardBalls, CellModel from, CellModel to)
	{
		// The pulse runs only on a drawn path; an empty path is being hidden instead.
		if (ShowPath(m_hintPath, boardBalls, from, to, false))
			m_hintPath.EffectHint();
	}

	public void HideHintPath()
	{
		if (m_hintPath != null)
			m_hintPath.HidePath(false);
	}

	public void ShowSourceTargetPath(BoardBalls boardBalls)
	{
		CellView source = GetTutorSourceCell();
		CellView target = GetTutorTargetCell();
		if (source != null && target != null)
			ShowPath(m_sourceTargetPath, boardBalls, source.model, target.model, false);
	}

	public void HideSourceTargetPath()
	{
		if (m_sourceTargetPath != null)
			m_sourceTargetPath.HidePath(false);
	}

	/// <summary>
	/// Returns true when a path of two or more cells was drawn.
	/// </summary>
	bool ShowPath(PathRenderer path, BoardBalls boardBalls, CellModel from, CellModel to, bool isInstantly)
	{
		if (path == null)
			return false;

		IList<GamePos> gamePosList = boardBalls.GetGeneralPath(from.row, from.col, to.row, to.col);
		path.CreatePath(this, gamePosList, prefabCell.width, prefabCell.height, isInstantly);
		return gamePosList.Count > 1;
	}

	/// <summary>
	/// "No path" feedback: the cell shakes sideways and comes back to its slot.
	/// </summary>
	public void NoPath(int row, int col)
	{
		CellView cell = GetCell(row, col);
		Vector3 localPosition = GetLocalPosition(row, col);
		LeanTween.cancel(cell.gameObject);
		cell.transform.localPosition = localPosition;
		LeanTween.moveLocalX(cell.gameObject, localPosition.x + 0.1f, 0.5f).setEase(LeanTweenType.easeShake);
	}

	// tutorial

	CellView GetTutorSourceCell()
	{
		foreach (CellView cell in m_cells)
		{
			if (cell.model.tutorSource != 0)
				return cell;
		}
		return null;
	}

	CellView GetTutorTargetCell()
	{
		foreach (CellView cell in m_cells)
		{
			if (cell.model.tutorTarget != 0)
				return cell;
		}
		return null;
	}

	public CellModel GetCellTutorSource()
	{
		CellView source = GetTutorSourceCell();
		return source == null ? null : source.model;
	}

	/// <summary>
	/// The drag hint runs from the source to the target; a step without a target gets the arrow
	/// on the source only.
	/// </summary>
	public void ShowTutorSourceTargetDrag(bool show)
	{
		CellView source = GetTutorSourceCell();
		CellView target = GetTutorTargetCell();
		if (source != null && target != null)
		{
			source.ShowTutorSourceTargetDrag(show, target);
		}
		else if (source != null)
		{
			source.ShowTutorSource(show);
		}
	}

	/// <summary>
	/// Returns false when the step has no target cell.
	/// </summary>
	public bool ShowTutorTarget(bool show)
	{
		CellView target = GetTutorTargetCell();
		if (target == null)
			return false;

		target.ShowTutorTarget(show);
		return true;
	}

	public void ShowTutorTargetCircles(bool show)
	{
		CellView target = GetTutorTargetCell();
		if (target != null)
			target.ShowTutorTargetCircles(show);
	}

	/// <summary>
	/// The cell the step marked for an info element (the editor marks one cell with 1); the element
	/// decides only how the cell is framed. Null if no cell is marked.
	/// </summary>
	public CellView GetGameInfoCell(GameInfoElement element)
	{
		foreach (CellView cell in m_cells)
		{
			if (cell.model.infoElement != 0)
				return cell;
		}
		return null;
	}

	/// <summary>
	/// Puts a tutorial step's cell marks on the board: each record (EditorCellModel.ToDict) sets the
	/// source, target, info element, flag, plate and swirl of its cell; every other cell loses them,
	/// as in the editor. Cells that change are redrawn.
	/// </summary>
	public void UpdateFromTutorial(IList<object> cells)
	{
		Dictionary<int, IDictionary<string, object>> records = new Dictionary<int, IDictionary<string, object>>();
		if (cells != null)
		{
			foreach (object e in cells)
			{
				IDictionary<string, object> dict = e as IDictionary<string, object>;
				records[Helper.ToInt(dict["r"]) * m_level.cols + Helper.ToInt(dict["c"])] = dict;
			}
		}

		for (int i = 0; i < m_cells.Count; i++)
		{
			CellView cell = m_cells[i];
			CellModel cm = cell.model;
			IDictionary<string, object> dict = records.ContainsKey(i) ? records[i] : new Dictionary<string, object>();

			int source = dict.ContainsKey("src") ? Helper.ToInt(dict["src"]) : 0;
			int target = dict.ContainsKey("trg") ? Helper.ToInt(dict["trg"]) : 0;
			// A shown arrow is hidden while the cell still has its mark, since the views ignore
			// unmarked cells.
			if (source == 0)
				cell.ShowTutorSource(false);
			if (target == 0)
				cell.ShowTutorTarget(false);
			cm.tutorSource = source;
			cm.tutorTarget = target;
			cm.infoElement = dict.ContainsKey("ie") ? Helper.ToInt(dict["ie"]) : 0;

			bool flag = dict.ContainsKey("f") && Helper.ToInt(dict["f"]) != 0;
			bool plate = dict.ContainsKey("p") && Helper.ToInt(dict["p"]) != 0;
			bool swirl = dict.ContainsKey("sw") && Helper.ToInt(dict["sw"]) == 1;
			if (cm.flag != flag || cm.plate != plate || cm.cellSwirl.active != swirl)
			{
				cm.flag = flag;
				cm.plate = plate;
				cm.cellSwirl.active = swirl;
				cell.ModelChanged();
			}
		}
	}

	// moving cells

	static Direction Opposite(Direction dir)
	{
		switch (dir)
		{
			case Direction.Top: return Direction.Bottom;
			case Direction.Bottom: return Direction.Top;
			case Direction.Left: return Direction.Right;
			case Direction.Right: return Direction.Left;
		}
		return dir;
	}

	/// <summary>
	/// True when the cell at (row, col) may step one cell in dir: the next cell is inside the board,
	/// no wall stands between, and it is a hole or a cell of the same group (which moves first).
	/// </summary>
	bool CanMoveCell(List<CellModel> group, int row, int col, Direction dir)
	{
		int newRow = row;
		int newCol = col;
		bool wall = false;
		switch (dir)
		{
			// Top raises the row index because rows are laid out upward in Create.
			case Direction.Top:
				newRow += 1;
				wall = newRow < m_level.rows && GetRoomModel(newRow, col).bottomWall != RoomModel.WallType.Free;
				break;
			case Direction.Bottom:
				newRow -= 1;
				wall = GetRoomModel(row, col).bottomWall != RoomModel.WallType.Free;
				break;
			case Direction.Left:
				newCol -= 1;
				wall = GetRoomModel(row, col).leftWall != RoomModel.WallType.Free;
				break;
			case Direction.Right:
				newCol += 1;
				wall = newCol < m_level.cols && GetRoomModel(row, newCol).leftWall != RoomModel.WallType.Free;
				break;
		}

		if (newRow < 0 || newRow >= m_level.rows || newCol < 0 || newCol >= m_level.cols || wall)
			return false;

		CellModel next = GetCellModel(newRow, newCol);
		return next.IsHole() || group.Contains(next);
	}

	bool CanMoveGroup(List<CellModel> group, Direction dir)
	{
		foreach (CellModel cm in group)
		{
			if (! CanMoveCell(group, cm.row, cm.col, dir))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Swaps the cell at (row, col) with the hole at (newRow, newCol): the views swap list slots so
	/// the index always matches each model's row and col. The hole snaps to its slot, the cell slides.
	/// </summary>
	void MoveCell(int row, int col, int newRow, int newCol)
	{
		int cols = m_level.cols;
		CellView hole = GetCell(newRow, newCol);
		CellView cell = GetCell(row, col);

		hole.model.Move(row, col);
		cell.model.Move(newRow, newCol);
		m_cells[row*cols + col] = hole;
		m_cells[newRow*cols + newCol] = cell;

		hole.transform.localPosition = GetLocalPosition(row, col);
		LeanTween.moveLocal(cell.gameObject, GetLocalPosition(newRow, newCol), MOVE_CELL_TIME);
	}

	/// <summary>
	/// Each group of arrow cells slides one cell along its direction, carrying its balls. A group
	/// that is blocked by the edge, a wall or another cell turns round and tries the other way;
	/// blocked both ways it stays. Returns true when any cell moved.
	/// </summary>
	public bool MoveCells(BoardBalls boardBalls)
	{
		bool moved = false;

		foreach (List<CellModel> group in m_movingCellGroups)
		{
			Direction dir = group[0].direction;
			if (! CanMoveGroup(group, dir))
			{
				dir = Opposite(dir);
				foreach (CellModel cm in group)
				{
					cm.direction = dir;
					CellView cell = GetCell(cm.row, cm.col);
					if (cell.movingCellView != null)
						cell.movingCellView.Turn(MOVE_CELL_TIME);
				}

				if (! CanMoveGroup(group, dir))
					continue;
			}

			// The leading cell moves first, so each cell steps into a hole.
			List<CellModel> cells = new List<CellModel>(group);
			cells.Sort((a, b) => (a.row - b.row) + (a.col - b.col));
			if (dir == Direction.Top || dir == Direction.Right)
				cells.Reverse();

			foreach (CellModel cm in cells)
			{
				int r = cm.row;
				int c = cm.col;

				// The ball is looked up before the move, while the cell model still has its old
				// row and col.
				BallModel ballModel = boardBalls.GetBallModel(cm);

				int newRow = r + (dir == Direction.Top ? 1 : dir == Direction.Bottom ? -1 : 0);
				int newCol = c + (dir == Direction.Right ? 1 : dir == Direction.Left ? -1 : 0);
				MoveCell(r, c, newRow, newCol);

				if (ballModel != null)
				{
					boardBalls.MoveBallToAnotherCell(ballModel, newRow, newCol);
					if (ballModel.view != null)
						ballModel.view.ChangePosition();
				}
			}
			moved = true;
		}

		return moved;
	}

	/// <summary>
	/// Seeds a group from any ungrouped arrow cell, then scans both ways along its axis and collects
	/// active cells of the same direction; an active cell with no direction ends the scan, while
	/// holes and cells with other directions are skipped over.
	/// </summary>
	void InitMovingGroups()
	{
		m_movingCellGroups.Clear();

		List<CellModel> movingCells = new List<CellModel>();
		foreach (CellView cell in m_cells)
		{
			if (cell.model.IsActive() && cell.model.isMoving)
				movingCells.Add(cell.model);
		}

		while (movingCells.Count > 0)
		{
			CellModel cellModel = movingCells[0];
			List<CellModel> group = new List<CellModel>();
			m_movingCellGroups.Add(group);

			Direction dir = cellModel.direction;
			bool vertical = dir == Direction.Top || dir == Direction.Bottom;
			int count = vertical ? m_level.rows : m_level.cols;
			int start = vertical ? cellModel.row : cellModel.col;

			group.Add(cellModel);
			movingCells.Remove(cellModel);
			for (int step = 1; step >= -1; step -= 2)
			{
				for (int i = start + step; i >= 0 && i < count; i += step)
				{
					CellModel cell = vertical ? GetCellModel(i, cellModel.col) : GetCellModel(cellModel.row, i);

					if (cell.direction == Direction.None && cell.IsActive())
						break;

					if (cell.direction != dir || ! cell.IsActive()) // get only same direction
						continue;

					group.Add(cell);
					movingCells.Remove(cell);
				}
			}
		}
	}

	// serialize/deserialize

	/// <summary>
	/// {"c": [CellModel.ToDict, ...]} for the cells with a flag, plate, swirl or direction; the
	/// others come back from the level.
	/// </summary>
	public object ToDict()
	{
		List<object> lst = new List<object>();
		foreach (CellView cell in m_cells)
		{
			CellModel cm = cell.model;
			if (cm.flag || cm.plate || cm.cellSwirl.active || cm.isMoving)
				lst.Add(cm.ToDict());
		}

		IDictionary<string, object> dict = new Dictionary<string, object>();
		dict["c"] = lst;
		return dict;
	}

	/// <summary>
	/// Restores a board just built by Create: the arrow cells, flags, plates and swirls are cleared,
	/// the saved records bring back the ones that remain (a record with "dir" is an arrow cell at
	/// its new place), and the cell views are built again, so nothing flies on or off.
	/// </summary>
	public void FromDict(IDictionary<string, object> dict)
	{
		foreach (CellView cell in m_cells)
		{
			CellModel cm = cell.model;
			if (cm.isMoving)
			{
				cm.type = 0;
				cm.modifier = 0;
				cm.spawnPoint = 0;
				cm.direction = Direction.None;
			}
			cm.flag = false;
			cm.plate = false;
			cm.cellSwirl.active = false;
		}

		foreach (object e in (IList<object>)dict["c"])
		{
			IDictionary<string, object> d = e as IDictionary<string, object>;
			GetCellModel(Helper.ToInt(d["r"]), Helper.ToInt(d["c"])).FromDict(d);
		}
		m_hasFlagsAndPlates = true;

		for (int i = 0; i < m_cells.Count; i++)
		{
			CellView cell = m_cells[i];
			cell.transform.parent = null;
			Destroy(cell.gameObject);
			m_cells[i] = CreateCellView(cell.model, m_localPositions[i]);
		}

		InitMovingGroups();
	}
}
