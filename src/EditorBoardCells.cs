/*
 * Builds and runs an editable grid of cell views for the level editor. CreateBoard clones each
 * cell and room model from the controller's board data, creates a cell view per slot and wall
 * views between neighbours, and records each slot's local position. Every per-slot list is flat
 * and indexed row * cols + col. Active cells with a direction are gathered into moving groups, and
 * MoveCells steps each group by swapping cells with holes and tweening cells and their balls to
 * slot positions. Tutorial tools place or toggle markers on single cells, which ToArray and
 * FromList save and restore.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EditorBoardCells : MonoBehaviour 
{
	public EditorCellView prefabCell;
	public EditorWallView prefabWall;

	/// <summary>
	/// Cell views in row-major order. MoveCell swaps entries, so the view at an index belongs to
	/// the cell model now at that slot.
	/// </summary>
	IList<EditorCellView> m_cells;	
	/// <summary>
	/// Cloned room models, one per slot, in the same order as m_cells. They hold the wall views
	/// created in CreateBoard.
	/// </summary>
	IList<EditorRoomModel> m_roomModels;

	/// <summary>
	/// Gap between cells and border around the grid, in world units. Both feed the size and
	/// position formulas in CreateBoard.
	/// </summary>
	public float space = 0.1f;
	public float margin = 0.2f;
	/// <summary>
	/// Width in cells of the smallest framed area. The camera and board placement use the larger of
	/// this and the real grid size.
	/// </summary>
	public int ambientCols = 9;

	/// <summary>
	/// Board data from the controller. Its rows and cols define the flat index used by every
	/// getter.
	/// </summary>
	BoardData m_level;

	/// <summary>
	/// Runs of cells that move together, rebuilt by InitMovingGroups after CreateBoard and after
	/// FromList.
	/// </summary>
	IList<EditorBoardCellGroup> m_movingCellGroups;

	/// <summary>
	/// Position of each slot, not of each cell. It is not swapped when cells move, so it gives the
	/// target spot for whatever cell sits there.
	/// </summary>
	IList<Vector3> m_localPositions;

	void Awake()
	{
		m_cells = new List<EditorCellView>();
		m_roomModels = new List<EditorRoomModel>();
		m_localPositions = new List<Vector3>();
		m_movingCellGroups = new List<EditorBoardCellGroup>();
	}

	/// <summary>
	/// Releases moving groups and room models and empties the lists. The cell views are children of
	/// this object, so Unity destroys them with it.
	/// </summary>
	void OnDestroy()
	{
		ClearMovingCellGroups();
		m_localPositions.Clear();
		m_cells.Clear();		
		foreach(var roomModel in m_roomModels)
			roomModel.CleanUp();
		m_roomModels.Clear();
	}

	void ClearMovingCellGroups()
	{
		// Lets Clear run even when the lists were never created.
		if (m_movingCellGroups == null)
			return;

		foreach(var group in m_movingCellGroups)
			group.CleanUp();
		m_movingCellGroups.Clear();
	}

	/// <summary>
	/// Callers must pass coordinates inside the grid, because there is no bounds check. With 5
	/// columns, (0, 5) maps to index 5, which is slot (1, 0).
	/// </summary>
	public EditorCellView GetCell(int row, int col)
	{
		return m_cells[row * m_level.cols + col];
	}

	public EditorCellModel GetCellModel(int row, int col)
	{
		return m_cells[row * m_level.cols + col].model;
	}

	public EditorRoomModel GetRoomModel(int row, int col)
	{
		return m_roomModels[row * m_level.cols + col];
	}

	/// <summary>
	/// Slot position relative to this board. MoveCellPosition and MoveCells use it as the tween
	/// target.
	/// </summary>
	public Vector3 GetLocalPosition(int row, int col)
	{
		return m_localPositions[row * m_level.cols + col];
	}

	public Vector3 GetPosition(int row, int col)
	{
		// Adds the slot offset straight to the board origin, so board rotation and scale are not
		// applied.
		return transform.position + m_localPositions[row * m_level.cols + col];
	}

	public void Clear()
	{
		ClearMovingCellGroups();

		if (m_localPositions != null)
			m_localPositions.Clear();
		if (m_cells != null)
		{
			foreach(var cell in m_cells)
			{
				// Destroy takes effect later in the frame, so the cell is unparented first to drop
				// it from this board's children at once.
				cell.transform.parent = null;
				Destroy(cell.gameObject);
			}

			m_cells.Clear();
		}
			
		if (m_roomModels != null) {
			foreach (var room in m_roomModels)
				room.CleanUp ();
			m_roomModels.Clear ();
		}
	}

	public int rows {
		// Zero before the first CreateBoard, while no level is set.
		get { return m_level == null ? 0 : m_level.rows; }
	}

	public int cols {
		get { return m_level == null ? 0 : m_level.cols; }
	}

	public BoardDataParams parameters {
		get { return m_level.parameters; }
	}

	/// <summary>
	/// Edits go to the clones made in CreateBoard. This hands every cell and room model back to the
	/// board data.
	/// </summary>
	public void UpdateLevel()
	{
		foreach(var cell in m_cells)
			m_level.SetCellModel(cell.model);
		foreach(var cellModel in m_roomModels)
			m_level.SetRoomModel(cellModel);
	}

	public void CreateBoard(EditorController controller)
	{
		// Clearing first keeps entries from a previous board from shifting every index.
		Clear();

		m_level = controller.boardData;

		float cellWidth = prefabCell.width;
		float cellHeight = prefabCell.height;

		// Each size is cells plus the gaps between them plus a margin on each side. With width 1,
		// space 0.1, margin 0.2 and 9 ambient columns this gives 9 + 0.8 + 0.4 = 10.2. The largest
		// of the three sizes becomes the framed area.
		float ambientSize = cellWidth*ambientCols + space*(ambientCols-1) + margin*2;
		float colsSize = cellWidth*m_level.cols + space*(m_level.cols-1) + margin*2;
		float rowsSize = cellHeight*m_level.rows + space*(m_level.rows-1) + margin*2;
		ambientSize = Mathf.Max(ambientSize, Mathf.Max(colsSize, rowsSize));

		HashSet<EditorCellModel> movingCellsSet = new HashSet<EditorCellModel>();


		for (int i=0; i<m_level.rows;i++) 
		{
			for (int j=0; j<m_level.cols; j++)
			{
				// Models are cloned so edits stay off the board data. Room models are added in the
				// same order as cells to keep indices aligned.
				EditorCellModel cellModel = m_level.GetCell(i, j).Clone();
				EditorRoomModel roomModel = m_level.GetRoom(i, j).Clone();
				m_roomModels.Add(roomModel);

				EditorCellView cell = Instantiate(prefabCell) as EditorCellView;
				cell.controller = controller;
				cell.transform.parent = transform;
				cell.SetModel (cellModel);

				// Centres the grid on the board origin. For 5 columns of width 1, colsSize is 5.8,
				// so column 0 gets x = 0.2 - 2.4 = -2.2 and column 4 gets x = 4.4 + 0.2 - 2.4 =
				// 2.2. Rows grow upward in y, which is why MoveCell treats Top as row + 1.
				Vector3 localPosition = new Vector3(j*(cellWidth+space) + margin - (colsSize-cellWidth)*0.5f,
					i*(cellHeight+space) + margin - (rowsSize-cellHeight)*0.5f, cell.transform.position.z);
				cell.transform.localPosition = localPosition;
				m_localPositions.Add(localPosition);

				m_cells.Add(cell);

				// Wall between this cell and its left neighbour, halfway across the gap. The first
				// column gets none, so outer edges have no walls.
				if (j>0)
				{
					EditorWallView wv = Instantiate(prefabWall) as EditorWallView;
					wv.transform.parent = this.transform;
					wv.transform.localPosition = localPosition + new Vector3(-(cellWidth+space)*0.5f, 0, 0);
					roomModel.leftWallView = wv;
					wv.Init (EditorWallView.Type.Left, roomModel, controller);
				}
				if(i>0)
				{
					EditorWallView wv = Instantiate(prefabWall) as EditorWallView;
					wv.transform.parent = this.transform;
					// Rotated 90 degrees to lie horizontally, halfway toward the row below.
					// Created only when that row exists.
					wv.transform.Rotate(Vector3.forward, 90);
					wv.transform.localPosition = localPosition + new Vector3(0, -(cellHeight+space)*0.5f, 0);
					roomModel.bottomWallView = wv;
					wv.Init (EditorWallView.Type.Bottom, roomModel, controller);
				}

				// Only active cells with a direction can move, so holes are never grouped.
				if (cellModel.direction != Direction.None && cellModel.IsActive())
				{
					movingCellsSet.Add(cellModel);
				}
			}
		}

		InitMovingGroups(movingCellsSet);

		// Reset to the origin so PositionBoard's translation does not add to a previous board's
		// offset.
		transform.position = Vector3.zero;
		// In portrait, the half-height is set so the half-width, size * W / H, is at least half
		// the framed area. At 1080 x 1920 with an area of 10.2, size = 5.1 * 1.78 ≈ 9.07 and the
		// half-width is 5.1. Ratios below 16:9 still use 16/9, which leaves extra width.
		if (Screen.width < Screen.height)
		{
			Camera.main.orthographicSize = 0.5f * ambientSize * Mathf.Max(16f / 9, (float)Screen.height / Screen.width);
		}

		PositionBoard(controller, ambientSize);
	}		

	void PositionBoard(EditorController controller, float ambientSize)
	{
		// The board centre goes half the framed area below the bottom edge of the top GUI, so the
		// area's top sits on that edge. The edge is the screen height minus the scaled GUI height,
		// converted to world y.
		ambientSize *= 0.5f;
		float screenV = Screen.height - controller.topGuiHeight*ScreenSettings.instance.factor;
		float worldV = Camera.main.ScreenToWorldPoint(new Vector3(0, screenV, 0)).y;

		transform.Translate(0, worldV-ambientSize, 0);
	}

	public void EnableWallSelection(bool enable)
	{
		foreach(var cell in m_cells)
			cell.EnableWallSelection(enable);

		foreach(var room in m_roomModels)
			room.EnableWallSelection(enable);
	}

	/// <summary>
	/// Returns true when the marker was placed, and false when it was removed or the action has no
	/// case here.
	/// </summary>
	public bool ApplyTutorialInventory(EditorCellView cell, TutorialToolData toolData)
	{
		bool added = false;
		switch(toolData.action)
		{
			case EditorTutorialAction.Source:
				added = SetSource(cell); break;
			case EditorTutorialAction.Target:
				added = SetTarget(cell); break;
			case EditorTutorialAction.Flag:
				added = SetFlag(cell); break;
			case EditorTutorialAction.Plate:
				added = SetPlate(cell); break;
			case EditorTutorialAction.Swirl:
				added = SetSwirl(cell); break;
			case EditorTutorialAction.InfoElement:
				added = SetInfoElement(cell); break;
		}

		return added;
	}

	public void ClearTutorialData()
	{
		// Strips every tutorial marker but keeps type and direction. ModelChanged runs only for
		// cells that held a marker.
		foreach(var cell in m_cells)
		{
			if (cell.model.source != 0 || cell.model.target != 0 ||
				cell.model.flag != 0 || cell.model.plate != 0 || cell.model.cellSwirl.active || cell.model.infoElement != 0)
			{
				cell.model.source = 0;
				cell.model.target = 0;
				cell.model.flag = 0;
				cell.model.plate = 0;
				cell.model.cellSwirl.active = false;
				cell.model.infoElement = 0;
				cell.ModelChanged();
			}
		}
	}

	/// <summary>
	/// Saves only cells with a tutorial marker or a direction. An empty result comes back as null
	/// rather than an empty array.
	/// </summary>
	public IDictionary<string, object>[] ToArray()
	{
		List<IDictionary<string, object>> lst = new List<IDictionary<string, object>>();

		foreach(var cell in m_cells)
		{
			if (cell.model.source != 0 || cell.model.target != 0 || cell.model.flag != 0 || cell.model.plate != 0 || cell.model.cellSwirl.active || cell.model.infoElement != 0 || cell.model.direction != Direction.None)
				lst.Add(cell.model.ToDict());
		}

		return lst.Count > 0 ? lst.ToArray() : null;
	}

	/// <summary>
	/// Restores what ToArray saved; a null list changes nothing. Moving cells are first cleared to
	/// holes, then each entry's r and c pick the cell whose model reads the dict. Groups are then
	/// rebuilt from the active cells with a direction.
	/// </summary>
	public void FromList(IList<object> lst)
	{
		HashSet<EditorCellModel> movingCellsSet = new HashSet<EditorCellModel>();

		if (lst == null)
			return;

		HideMovingCells();

		foreach(var e in lst)
		{
			var dict = e as IDictionary<string, object>;
			EditorCellView cell = GetCell(Helper.ToInt(dict["r"]), Helper.ToInt(dict["c"]));
			if (cell != null)
			{
				cell.model.FromDict(dict);
				cell.ModelChanged();

				if (cell.model.IsActive() && cell.model.direction != Direction.None)
				{
					movingCellsSet.Add(cell.model);
				}
			}
		}

		ClearMovingCellGroups();

		InitMovingGroups(movingCellsSet);
	}

	void HideMovingCells()
	{
		foreach(var cell in m_cells)
		{
			if (cell.model.direction != Direction.None)
			{
				// Clear sets type 0, so these cells become holes and stop moving.
				cell.model.Clear();
				cell.ModelChanged();
			}
		}
	}

	public void ClearTutorialSource()
	{
		// clear old source
		foreach(var cell in m_cells)
		{
			// Stops at the first cell found with a non-zero source.
			if (cell.model.source != 0)
			{
				cell.model.source = 0;
				cell.ModelChanged();
				break;
			}
		}
	}

	public EditorCellView GetTargetCell()
	{
		foreach(var cell in m_cells)
		{
			// Returns the first cell whose target is 1, or null when none is.
			if (cell.model.target == 1)
			{
				return cell;
			}
		}
		return null;
	}

	/// <summary>
	/// A toggle. On the current source it removes the source and returns false. Otherwise it clears
	/// the first other cell with source 1, makes this cell the source and returns true.
	/// </summary>
	bool SetSource(EditorCellView cell)
	{
		if (cell.model.source == 1) // the same cell -> delete
		{
			cell.model.source = 0;
			cell.ModelChanged();
			return false;
		}

		// clear old source
		foreach(var c in m_cells)
		{
			if (c.model.source == 1)
			{
				c.model.source = 0;
				c.ModelChanged();
				break;
			}
		}

		cell.model.source = 1;
		cell.ModelChanged();
		return true;
	}

	/// <summary>
	/// Same single-owner toggle as SetSource, for the target marker.
	/// </summary>
	bool SetTarget(EditorCellView cell)
	{
		if (cell.model.target == 1)
		{
			cell.model.target = 0;
			cell.ModelChanged();
			return false;
		}

		// clear old target
		foreach(var c in m_cells)
		{
			if (c.model.target == 1)
			{
				c.model.target = 0;
				c.ModelChanged();
				break;
			}
		}

		cell.model.target = 1;
		cell.ModelChanged();
		return true;
	}

	/// <summary>
	/// Toggled per cell with no single-owner rule, so many cells can carry a flag.
	/// </summary>
	bool SetFlag(EditorCellView cell)
	{
		if (cell.model.flag != 0) // the same cell -> delete
		{
			cell.model.flag = 0;
			cell.ModelChanged();
			return false;
		}
			
		cell.model.flag = 1;
		cell.ModelChanged();
		return true;
	}

	/// <summary>
	/// Per-cell toggle like SetFlag.
	/// </summary>
	bool SetPlate(EditorCellView cell)
	{
		if (cell.model.plate != 0) // the same cell -> delete
		{
			cell.model.plate = 0;
			cell.ModelChanged();
			return false;
		}

		cell.model.plate = 1;
		cell.ModelChanged();
		return true;
	}

	/// <summary>
	/// Per-cell toggle of the cell's swirl, like SetFlag.
	/// </summary>
	bool SetSwirl(EditorCellView cell)
	{
		if (cell.model.cellSwirl.active) // the same cell -> delete
		{
			cell.model.cellSwirl.active = false;
			cell.ModelChanged();
			return false;
		}

		cell.model.cellSwirl.active = true;
		cell.ModelChanged();
		return true;
	}

	/// <summary>
	/// Single-owner like the source: placing it on a new cell clears the first other cell holding
	/// 1.
	/// </summary>
	bool SetInfoElement(EditorCellView cell)
	{
		if (cell.model.infoElement != 0) // the same cell -> delete
		{
			cell.model.infoElement = 0;
			cell.ModelChanged();
			return false;
		}

		// clear old info element
		foreach(var c in m_cells)
		{
			if (c.model.infoElement == 1)
			{
				c.model.infoElement = 0;
				c.ModelChanged();
				break;
			}
		}

		cell.model.infoElement = 1;
		cell.ModelChanged();
		return true;
	}

	/// <summary>
	/// Swaps the cell at (row, col) with the one at the target slot, but only when the target is in
	/// range and is a hole. Both models get new coordinates and the two views trade places in
	/// m_cells. MoveCellPosition moves them on screen.
	/// </summary>
	public bool MoveCell(int row, int col, int newRow, int newCol) // return true is move was done
	{
		bool ret = false;

		int rows = m_level.rows;
		int cols = m_level.cols;

		if (newCol < 0 || newCol >= cols || newRow < 0 || newRow >= rows)
			return false;

		var newCell = GetCell(newRow, newCol);
		if (newCell.model.IsHole())
		{			
			var currentCell = GetCell(row, col);

			newCell.model.Move(row, col);

			currentCell.model.Move(newRow, newCol);

			m_cells[row*cols + col] = newCell;
			m_cells[newRow*cols + newCol] = currentCell;

			ret = true;
		}
		
		return ret;
	}

	public bool MoveCell(int row, int col, Direction dir) // return true if move was done
	{
		int newRow = row;
		int newCol = col;
		switch(dir)
		{
			// Top means row + 1 because rows grow upward in y. Any other value leaves the target
			// equal to the start.
			case Direction.Top: newRow+=1; break;
			case Direction.Bottom: newRow-=1; break;
			case Direction.Left: newCol-=1; break;
			case Direction.Right: newCol +=1; break;
		}

		return MoveCell(row, col, newRow, newCol);
	}

	/// <summary>
	/// After a swap, puts each view at its slot. Active cells tween over t seconds and holes snap
	/// at once, so a hole never visibly slides.
	/// </summary>
	public void MoveCellPosition(int row1, int col1, int row2, int col2, float t, LeanTweenType easeType)
	{
		var cell1 = GetCell(row1, col1);
		Vector3 cellPosition1 = GetLocalPosition(row1, col1);
		var cell2 = GetCell(row2, col2);
		Vector3 cellPosition2 = GetLocalPosition(row2, col2);

		if (cell1.model.IsActive())
		{
			LeanTween.moveLocal(cell1.gameObject, cellPosition1, t).setEase(easeType);
		}
		else
		{
			cell1.gameObject.transform.localPosition = cellPosition1;
		}

		if (cell2.model.IsActive())
		{
			LeanTween.moveLocal(cell2.gameObject, cellPosition2, t).setEase(easeType);
		}
		else
		{
			cell2.gameObject.transform.localPosition = cellPosition2;
		}
	}

	public void MoveCells(EditorBoardBalls boardBalls, bool isBack)
	{		
		//	*** this code handles the situation, when a ball has collision with another ball which is on a cell 
		//	with moving direction different than the ball’s current direction.
		//	*** In this situation border game will interpret such collision as the final movement along the initial
		//	direction and initiate movement of the collided ball along its cell’s direction. 
		//	This will cause incorrect resulting positions of our balls.
		for (int i=0; i<m_movingCellGroups.Count; i++) 
		{
			var moveGroup = m_movingCellGroups[i];

			moveGroup.moveBack = isBack;

			bool canMove = moveGroup.CanMove(this); 
			if (!canMove)
			{
				// A blocked group flips its direction and checks once more. If it is still
				// blocked, it stays put this step.
				moveGroup.FlipDirection(this, true);

				canMove = moveGroup.CanMove(this); 
			}

			if (canMove)
			{
				moveGroup.Reset();

				Direction dir = moveGroup.currentMoveDirection;

				var cm = moveGroup.Next();

				// Next is called until it returns null, moving each yielded cell one slot in the
				// group's direction.
				while(cm != null)
				{
					int r = cm.row;
					int c = cm.col;

					// The ball is looked up before the move, while cm still holds its old
					// coordinates.
					var ballModel = boardBalls.GetBallModel(cm);

					// A cell whose destination is not a hole stays put, and so does its ball.
					bool result = MoveCell(r, c, dir);
					if (result)
					{

						int newRow = cm.row;
						int newCol = cm.col;

						float time = 0.1f;
						LeanTweenType easeType = LeanTweenType.linear;
						// After the swap, (r, c) holds the hole and (newRow, newCol) the moved
						// cell, so the hole snaps and the cell tweens.
						MoveCellPosition(r, c, newRow, newCol, time, easeType);

						if (ballModel != null)
						{
							ballModel.UpdatePosition(newRow, newCol);

							if (ballModel.view != null)
							{
								// The ball keeps its own depth and tweens with its cell for the
								// same 0.1 s. UpdateView runs when it arrives.
								Vector3 p = GetLocalPosition(newRow, newCol);
								p.z = ballModel.view.transform.localPosition.z;

								LeanTween.moveLocal(ballModel.view.gameObject, p, time).setEase(easeType).setOnComplete((object x) => {

									ballModel.UpdateView();
								});
							}
						}
					}

					cm = moveGroup.Next();
				}
			}
		}
	}

	/// <summary>
	/// Splits moving cells into groups. Each pass takes an arbitrary seed and scans both ways along
	/// its axis: the column for Top/Bottom, the row for Left/Right. An active cell with no
	/// direction ends a scan, holes and other-direction cells are skipped, and same-direction cells
	/// join. For a column with Top cells at rows 0, 2 and 4, a hole at 1 and a still cell at 3,
	/// seed row 0 gives {0, 2} and row 4 forms its own group.
	/// </summary>
	void InitMovingGroups(HashSet<EditorCellModel> movingCellsSet)
	{
		int rows = m_level.rows;
		int cols = m_level.cols;

		while(movingCellsSet.Count > 0)
		{
			EditorCellModel cellModel = null;
			foreach(var cm in movingCellsSet)
			{
				cellModel = cm;
				break;
			}

			EditorBoardCellGroup boardCellGroup = new EditorBoardCellGroup();
			m_movingCellGroups.Add(boardCellGroup);
			boardCellGroup.Add(cellModel);
			// Taking joined cells out of the set keeps them from seeding another group.
			movingCellsSet.Remove(cellModel);

			int row = cellModel.row;
			int col = cellModel.col;
			Direction dir = cellModel.direction;

			if (dir == Direction.Top || dir == Direction.Bottom)
			{
				for (int i=row+1; i<rows; i++)
				{
					var cell = GetCellModel(i, col);

					if (cell.direction == Direction.None && cell.IsActive())
						break;
					
					if (cell.direction != dir || !cell.IsActive()) // get only same direction
						continue;

					boardCellGroup.Add(cell);
					movingCellsSet.Remove(cell);
				}

				for (int i=row-1; i>=0; i--)
				{
					var cell = GetCellModel(i, col);

					if (cell.direction == Direction.None && cell.IsActive())
						break;

					if (cell.direction != dir || !cell.IsActive()) // get only same direction
						continue;

					boardCellGroup.Add(cell);
					movingCellsSet.Remove(cell);
				}
			}
			else if (dir == Direction.Left || dir == Direction.Right)
			{
				for (int i=col+1; i<cols; i++)
				{
					var cell = GetCellModel(row, i);

					if (cell.direction == Direction.None && cell.IsActive())
						break;

					if (cell.direction != dir || !cell.IsActive()) // get only same direction
						continue;

					boardCellGroup.Add(cell);
					movingCellsSet.Remove(cell);
				}

				for (int i=col-1; i>=0; i--)
				{
					var cell = GetCellModel(row, i);

					if (cell.direction == Direction.None && cell.IsActive())
						break;

					if (cell.direction != dir || !cell.IsActive()) // get only same direction
						continue;

					boardCellGroup.Add(cell);
					movingCellsSet.Remove(cell);
				}
			}
		}

		movingCellsSet.Clear();
	}

}
