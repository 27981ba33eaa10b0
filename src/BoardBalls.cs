using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The ball side of the game board, on the object tagged "Board" next to BoardCells: the grid of
/// balls and pieces (row-major, row * cols + col, row 0 at the bottom) with their views, the
/// selected, dragged and target ball, paths, chains, the opponent's turn (new balls, monsters from
/// the level's queue, cell artefacts), the pieces' turn, boosters, pythons and the saved game.
/// </summary>
public class BoardBalls : MonoBehaviour
{
	/// <summary>
	/// Local z of a ball on the board: above the plate (-0.1), below the cell covers (-1).
	/// </summary>
	private const float BALL_Z = -0.5f;
	private const float CHAIN_EFFECT_TIME = 0.5f;
	private const float INVENTORY_MOVE_TIME = 0.5f;
	/// <summary>
	/// A swirl collects the 5x5 square around its cell.
	/// </summary>
	private const int SWIRL_RADIUS = 2;

	// pooled views, registered with CommonSpace.instance.factories in Awake
	public GameObject ballPrefab;
	public GameObject dwellerStaticPrefab;
	public GameObject dwellerAnimPrefab;
	public GameObject warriorStaticPrefab;
	public GameObject warriorAnimPrefab;
	/// <summary>
	/// One ArtefactView prefab per ArtefactType, indexed by the type's value; child 0 is the view
	/// object.
	/// </summary>
	public GameObject[] artefactPrefabs;

	BoardCells m_boardCells;
	BoardEffects m_boardEffects;
	BoardData m_boardData;
	BallModel[] m_balls = new BallModel[0];
	Pythons m_pythons = new Pythons();
	TutorialStepBallCounter m_tutorStepCounter = new TutorialStepBallCounter();
	bool m_isWarrior;

	BallModel m_selectedBallModel;
	BallModel m_draggedBallModel;
	CellModel m_targetCell;
	ArtefactModel m_toolPiece;
	BallModel m_toolTarget;
	bool m_isInventoryMove;
	int m_inventoryRow = -1;
	int m_inventoryCol = -1;

	IList<IList<BallModel>> m_chains = new List<IList<BallModel>>();
	IList<CellModel> m_chainCells = new List<CellModel>();

	int m_totalMonsters;
	int m_emittedMonsters;

	// the tally of one hit
	int m_collected;
	int[] m_colorTypesCollected;
	int m_monstersRemoved;
	IList<BallModel> m_producers = new List<BallModel>();

	void Awake()
	{
		// Nothing else registers the view pools.
		AddFactory(FactoryType.BALL, ballPrefab);
		AddFactory(FactoryType.BALL_DWELLER_STATIC, dwellerStaticPrefab);
		AddFactory(FactoryType.BALL_DWELLER_ANIM, dwellerAnimPrefab);
		AddFactory(FactoryType.BALL_WARRIOR_STATIC, warriorStaticPrefab);
		AddFactory(FactoryType.BALL_WARRIOR_ANIM, warriorAnimPrefab);
	}

	/// <summary>
	/// A pool left by an earlier board is replaced, so the views come from this board's prefabs.
	/// </summary>
	void AddFactory(FactoryType type, GameObject prefab)
	{
		if (prefab != null)
		{
			Factories factories = CommonSpace.instance.factories;
			factories.CleanUpFactory(type);
			factories.AddFactory(type, prefab);
		}
	}

	GameController gameController
	{
		get { return CommonSpace.instance.gameController; }
	}

	public BoardCells boardCells
	{
		get
		{
			if (m_boardCells == null)
			{
				m_boardCells = GetComponent<BoardCells>();
			}
			return m_boardCells;
		}
	}

	public BoardEffects boardEffects
	{
		get
		{
			if (m_boardEffects == null)
			{
				m_boardEffects = GetComponentInChildren<BoardEffects>();
			}
			return m_boardEffects;
		}
	}

	public Pythons pythons
	{
		get { return m_pythons; }
	}

	// grid

	int rows
	{
		get { return m_boardData == null ? 0 : m_boardData.rows; }
	}

	int cols
	{
		get { return m_boardData == null ? 0 : m_boardData.cols; }
	}

	bool IsInside(int row, int col)
	{
		return row >= 0 && row < rows && col >= 0 && col < cols;
	}

	public BallModel GetBallModel(int row, int col)
	{
		return IsInside(row, col) ? m_balls[row * cols + col] : null;
	}

	public BallModel GetBallModel(CellModel cm)
	{
		return GetBallModel(cm.row, cm.col);
	}

	public BallModel[] GetBallSlots()
	{
		return m_balls;
	}

	/// <summary>
	/// The balls on the 4 cells around (row, col), or on the 8 with the diagonals.
	/// </summary>
	public IList<BallModel> GetAdjacentBallModels(int row, int col, bool withDiagonals, bool withDeleted)
	{
		IList<BallModel> result = new List<BallModel>();
		for (int i = row - 1; i <= row + 1; i++)
		{
			for (int j = col - 1; j <= col + 1; j++)
			{
				if ((i == row && j == col) || (! withDiagonals && i != row && j != col))
					continue;
				BallModel bm = GetBallModel(i, j);
				if (bm != null && (withDeleted || ! bm.deleted))
					result.Add(bm);
			}
		}
		return result;
	}

	IList<ArtefactModel> GetArtefacts()
	{
		IList<ArtefactModel> result = new List<ArtefactModel>();
		foreach (BallModel bm in m_balls)
		{
			ArtefactModel am = bm as ArtefactModel;
			if (am != null && ! am.deleted)
				result.Add(am);
		}
		return result;
	}

	/// <summary>
	/// Puts bm into (row, col); its old slot is emptied only while it still holds bm, so the balls
	/// of a group may be moved in any order.
	/// </summary>
	public void MoveBallToAnotherCell(BallModel bm, int row, int col)
	{
		int index = bm.row * cols + bm.col;
		if (m_balls[index] == bm)
		{
			m_balls[index] = null;
			boardCells.GetCell(bm.row, bm.col).OnBallDisappear();
		}
		m_balls[row * cols + col] = bm;
		bm.UpdatePosition(row, col);
	}

	void AddModel(BallModel bm, bool appear)
	{
		m_balls[bm.row * cols + bm.col] = bm;
		CreateView(bm, appear);
	}

	void CreateView(BallModel bm, bool appear)
	{
		BallView view;
		ArtefactModel am = bm as ArtefactModel;
		if (am != null)
		{
			GameObject obj = Instantiate(artefactPrefabs[(int)am.type]) as GameObject;
			view = obj.GetComponent<ArtefactView>();
			view.SetViewObject(obj.transform.GetChild(0).gameObject);
		}
		else
		{
			Factories factories = CommonSpace.instance.factories;
			view = factories.Get(FactoryType.BALL).GetComponent<BallView>();
			GameObject staticObj = factories.Get(m_isWarrior ? FactoryType.BALL_WARRIOR_STATIC : FactoryType.BALL_DWELLER_STATIC);
			staticObj.transform.parent = view.transform;
			staticObj.transform.localPosition = Vector3.zero;
			staticObj.transform.localScale = Vector3.one;
			view.SetStaticViewObject(staticObj);
			view.SetWarrior(m_isWarrior);
		}
		view.transform.parent = transform;
		Vector3 position = boardCells.GetLocalPosition(bm.row, bm.col);
		position.z = BALL_Z;
		view.transform.localPosition = position;
		view.SetModel(bm);
		// SetModel of a piece decides on its own whether it flies in.
		if (! appear)
		{
			view.effectAppearMove = false;
		}
	}

	/// <summary>
	/// Removes a view at once, with no effect: disabled first, so its Update no longer runs, and
	/// parted from its model, so it does not touch the cell.
	/// </summary>
	void DestroyView(BallModel bm)
	{
		BallView view = bm.view;
		if (view != null)
		{
			view.enabled = false;
			view.Delete();
			bm.view = null;
			Destroy(view.gameObject);
		}
	}

	/// <summary>
	/// A new piece for the board: a colour if its type has one (never completing a chain when
	/// noAutoCollect is set), a random direction for movers, the next colour of a Mutable.
	/// </summary>
	ArtefactModel CreateArtefact(int row, int col, ArtefactType type, bool noAutoCollect)
	{
		int colorType = ArtefactModel.HasColorType(type) ? GetNewColorType(row, col, noAutoCollect) : -1;
		Direction dir = Direction.Top;
		if (ArtefactModel.HasHorizontalDirection(type))
		{
			dir = ArtefactModel.GetRandomHorizontalDirection();
		}
		else if (ArtefactModel.HasDirection(type))
		{
			dir = ArtefactModel.GetRandomDirection();
		}
		return AddArtefact(row, col, type, colorType, dir);
	}

	/// <summary>
	/// Puts a new piece with its view on the board (Python adds its pieces here).
	/// </summary>
	public ArtefactModel AddArtefact(int row, int col, ArtefactType type, int colorType, Direction dir)
	{
		ArtefactModel am = new ArtefactModel(row, col, type, colorType, 0, -1, dir);
		am.Init(m_boardData, this);
		AddModel(am, true);
		return am;
	}

	/// <summary>
	/// A random colour of the level; with noAutoCollect one that does not complete a chain at
	/// (row, col) when there is such a colour.
	/// </summary>
	public int GetNewColorType(int row, int col, bool noAutoCollect)
	{
		int numColors = m_boardData.parameters.numColors;
		int colorType = UnityEngine.Random.Range(0, numColors);
		if (noAutoCollect && GetBallModel(row, col) == null)
		{
			for (int i = 0; i < numColors; i++)
			{
				int c = (colorType + i) % numColors;
				BallModel probe = new BallModel(row, col, c);
				m_balls[row * cols + col] = probe;
				bool isChain = IsInChains(probe, FindChains(m_boardData.parameters.chainLength));
				m_balls[row * cols + col] = null;
				if (! isChain)
				{
					return c;
				}
			}
		}
		return colorType;
	}

	// pieces' calls

	public void RemoveArtefact(ArtefactModel am)
	{
		DeletePiece(am);
	}

	/// <summary>
	/// A Pearl or TweenBall becomes a plain ball of its colour; the piece's view shrinks away while
	/// the ball's view grows in.
	/// </summary>
	public void ReplaceArtefactWithBall(ArtefactModel am)
	{
		ReplaceModel(am, new BallModel(am.row, am.col, am.colorType));
	}

	/// <summary>
	/// The piece's type was changed (Monster2 to Monster1): it is built again, so its flags and its
	/// view follow the new type.
	/// </summary>
	public void ChangeArtefactType(ArtefactModel am)
	{
		ReplaceModel(am, new ArtefactModel(am));
	}

	void ReplaceModel(BallModel bm, BallModel newBm)
	{
		int index = bm.row * cols + bm.col;
		if (m_balls[index] == bm)
		{
			m_balls[index] = newBm;
		}
		if (m_selectedBallModel == bm)
		{
			m_selectedBallModel = null;
		}
		bm.selected = false;
		bm.deleted = true;
		CreateView(newBm, false);
	}

	public void BurnBall(BallModel bm)
	{
		bm.burnt = true;
		LoseBall(bm);
	}

	public void EatBall(BallModel bm)
	{
		LoseBall(bm);
	}

	/// <summary>
	/// A ball eaten or burnt by a piece: its soul rises, and on a Survival board the player loses a
	/// collected ball of its colour, shown by the "-1" on the soul.
	/// </summary>
	void LoseBall(BallModel bm)
	{
		if (bm.deleted)
			return;
		if (! (bm is ArtefactModel))
		{
			GameController gc = gameController;
			bool isLost = m_boardData.kind == GameKind.Survival && bm.colorType >= 0 &&
				(gc.playerCommonScore > 0 || (bm.colorType < gc.playerScore.Length && gc.playerScore[bm.colorType] > 0));
			gc.ShowSoul(bm, isLost);
			if (isLost)
			{
				int[] colorTypes = NewColorTypeCounts();
				colorTypes[bm.colorType] = 1;
				gc.DecreasePlayerScore(1, colorTypes);
			}
		}
		DeletePiece(bm);
	}

	void DeletePiece(BallModel bm)
	{
		bm.deleted = true;
		bm.selected = false;
		if (m_selectedBallModel == bm)
		{
			m_selectedBallModel = null;
		}
		int index = bm.row * cols + bm.col;
		if (m_balls[index] == bm)
		{
			m_balls[index] = null;
			boardCells.GetCell(bm.row, bm.col).OnBallDisappear();
		}
	}

	// selection and drag

	public BallModel draggedBallModel
	{
		get { return m_draggedBallModel; }
	}

	public CellModel targetCell
	{
		set { m_targetCell = value; }
	}

	public bool IsBallSelectable(BallModel bm)
	{
		return bm != null && ! bm.deleted && bm.selectable && ! boardCells.GetCellModel(bm.row, bm.col).isLocking;
	}

	/// <summary>
	/// A tap on a ball. With a booster that acts on a ball, the ball becomes its target; a selected
	/// piece that can go onto the ball (a tool piece, a swap) is moved there; otherwise the ball is
	/// selected, or shakes when it cannot move.
	/// </summary>
	public void TrySelect(BallView view)
	{
		BallModel bm = view.model;
		if (bm == null || bm.deleted)
			return;

		InventoryItem item = Inventory.instance.selectedItem;
		if (item != null && IsBallInventory(item))
		{
			if (CanUseInventoryOn(item, bm))
			{
				SetInventoryTarget(bm.row, bm.col);
				gameController.state = gameController.isTutorial ? GameState.TUTOR_INVENTORY_START_MOVE : GameState.INVENTORY_START_MOVE;
			}
			else
			{
				LockedByCellEffect(bm);
			}
			return;
		}

		if (bm == m_selectedBallModel)
			return;

		CellModel cm = boardCells.GetCellModel(bm.row, bm.col);
		if (m_selectedBallModel != null && gameController.state == GameState.PLAYER_IDLE && CanMoveToCell(cm))
		{
			m_targetCell = cm;
			gameController.state = GameState.PLAYER_STEP;
		}
		else if (IsBallSelectable(bm))
		{
			UnselectBall();
			m_selectedBallModel = bm;
			bm.selected = true;
		}
		else
		{
			LockedByCellEffect(bm);
		}
	}

	/// <summary>
	/// "Can't move" feedback on the ball's cell.
	/// </summary>
	public void LockedByCellEffect(BallModel bm)
	{
		boardCells.NoPath(bm.row, bm.col);
	}

	public bool HasSelectedBall()
	{
		return m_selectedBallModel != null;
	}

	public bool IsBallSelected(int row, int col)
	{
		BallModel bm = GetBallModel(row, col);
		return bm != null && bm == m_selectedBallModel;
	}

	public void UnselectBall()
	{
		if (m_selectedBallModel != null)
		{
			m_selectedBallModel.selected = false;
			m_selectedBallModel = null;
		}
	}

	/// <summary>
	/// Drops the marked target cell, and the selected ball when it can no longer move.
	/// </summary>
	public void ClearSelection()
	{
		if (m_targetCell != null)
		{
			m_targetCell.selected = false;
			m_targetCell = null;
		}
		if (m_selectedBallModel != null && ! IsBallSelectable(m_selectedBallModel))
		{
			UnselectBall();
		}
	}

	public bool HasDraggedBall()
	{
		return m_draggedBallModel != null;
	}

	public void SetDraggedBallModel(int row, int col)
	{
		BallModel bm = GetBallModel(row, col);
		if (bm != null && bm.view != null)
		{
			m_draggedBallModel = bm;
			bm.view.EffectDrag(true);
		}
	}

	public void SetDraggedBallPosition(Vector3 position)
	{
		if (m_draggedBallModel != null && m_draggedBallModel.view != null)
		{
			m_draggedBallModel.view.transform.position = position;
		}
	}

	/// <summary>
	/// The dragged ball goes back to its cell and is no longer dragged.
	/// </summary>
	public void ResetDraggedBallPosition()
	{
		if (m_draggedBallModel != null && m_draggedBallModel.view != null)
		{
			BallView view = m_draggedBallModel.view;
			view.EffectDrag(false);
			Vector3 position = boardCells.GetLocalPosition(m_draggedBallModel.row, m_draggedBallModel.col);
			position.z = BALL_Z;
			view.transform.localPosition = position;
		}
		m_draggedBallModel = null;
	}

	public void ClearDraggedBallModel()
	{
		m_draggedBallModel = null;
	}

	public void SelectDraggedBallModel()
	{
		if (m_draggedBallModel != null && m_draggedBallModel != m_selectedBallModel)
		{
			UnselectBall();
			m_selectedBallModel = m_draggedBallModel;
			m_selectedBallModel.selected = true;
		}
	}

	/// <summary>
	/// The finger is lifted: the ball stops growing; where it lands is decided by the drop.
	/// </summary>
	public void EndDrag()
	{
		if (m_draggedBallModel != null && m_draggedBallModel.view != null)
		{
			m_draggedBallModel.view.EffectDrag(false);
		}
	}

	// paths and the move

	bool IsPassable(int row, int col)
	{
		BallModel bm = GetBallModel(row, col);
		return boardCells.GetCellModel(row, col).IsForBall() && (bm == null || bm.invisible);
	}

	bool IsWallBetween(int row, int col, int newRow, int newCol)
	{
		if (row == newRow)
			return boardCells.GetRoomModel(row, Mathf.Max(col, newCol)).leftWall != RoomModel.WallType.Free;
		return boardCells.GetRoomModel(Mathf.Max(row, newRow), col).bottomWall != RoomModel.WallType.Free;
	}

	/// <summary>
	/// The shortest path from (r0, c0) to (r1, c1), both ends included, one cell up, down, left or
	/// right at a time over active cells with no ball and no wall between; empty when there is
	/// none.
	/// </summary>
	public IList<GamePos> GetGeneralPath(int r0, int c0, int r1, int c1)
	{
		return FindPath(r0, c0, r1, c1, false);
	}

	/// <summary>
	/// Breadth-first search; with toBall the end cell may hold the ball a piece goes onto.
	/// Invisible pieces do not block the way.
	/// </summary>
	IList<GamePos> FindPath(int r0, int c0, int r1, int c1, bool toBall)
	{
		List<GamePos> path = new List<GamePos>();
		if (! IsInside(r0, c0) || ! IsInside(r1, c1) || (r0 == r1 && c0 == c1) ||
			! boardCells.GetCellModel(r1, c1).IsForBall() || (! toBall && GetBallModel(r1, c1) != null))
		{
			return path;
		}

		int start = r0 * cols + c0;
		int end = r1 * cols + c1;
		int[] from = new int[rows * cols];
		for (int i = 0; i < from.Length; i++)
			from[i] = -1;
		from[start] = start;
		Queue<int> queue = new Queue<int>();
		queue.Enqueue(start);
		int[] dRows = { 1, -1, 0, 0 };
		int[] dCols = { 0, 0, -1, 1 };
		while (queue.Count > 0 && from[end] < 0)
		{
			int index = queue.Dequeue();
			int row = index / cols;
			int col = index % cols;
			for (int d = 0; d < 4; d++)
			{
				int newRow = row + dRows[d];
				int newCol = col + dCols[d];
				int newIndex = newRow * cols + newCol;
				if (IsInside(newRow, newCol) && from[newIndex] < 0 && ! IsWallBetween(row, col, newRow, newCol) &&
					(newIndex == end || IsPassable(newRow, newCol)))
				{
					from[newIndex] = index;
					queue.Enqueue(newIndex);
				}
			}
		}

		if (from[end] >= 0)
		{
			for (int index = end; index != start; index = from[index])
				path.Add(new GamePos(index / cols, index % cols));
			path.Add(new GamePos(r0, c0));
			path.Reverse();
		}
		return path;
	}

	/// <summary>
	/// A swap (the Swap booster or a SwapBall) exchanges two movable balls without a path.
	/// </summary>
	bool IsSwap(BallModel bm, BallModel target)
	{
		ArtefactModel am = bm as ArtefactModel;
		return target != null && target != bm && target.movable &&
			(Inventory.instance.selected == InventoryType.Swap || (am != null && am.type == ArtefactType.SwapBall));
	}

	/// <summary>
	/// Whether the selected ball can go to the cell: a free cell it can reach (any free cell with
	/// Teleport), a ball it swaps with, or a ball a tool piece can reach and act on.
	/// </summary>
	public bool CanMoveToCell(CellModel cm)
	{
		BallModel bm = m_selectedBallModel;
		if (bm == null || cm == null || ! cm.IsForBall())
			return false;

		BallModel target = GetBallModel(cm);
		if (target == bm)
			return false;
		if (IsSwap(bm, target))
			return true;
		if (target == null && Inventory.instance.selected == InventoryType.Teleport)
			return true;
		if (! bm.CanBeMovedOnBall(target))
			return false;
		return FindPath(bm.row, bm.col, cm.row, cm.col, target != null).Count > 0;
	}

	Vector3 GetWaypoint(int row, int col, BallView view)
	{
		Vector3 position = boardCells.GetPosition(row, col);
		position.z = view.transform.position.z;
		return position;
	}

	/// <summary>
	/// Starts the selected ball to the target cell: it walks the path, or swaps, or teleports. The
	/// ball's view ends the move (MOVED or TUTOR_MOVED).
	/// </summary>
	public void Move()
	{
		BallModel bm = m_selectedBallModel;
		CellModel cm = m_targetCell;
		m_selectedBallModel = null;
		m_toolTarget = null;
		m_isInventoryMove = false;
		if (bm == null || cm == null || bm.view == null)
		{
			// Nothing walks: the move ends on the next frames, after GameController's MOVING.
			LeanTween.delayedCall(gameObject, 0.1f, () => {
				gameController.state = gameController.isTutorial ? GameState.TUTOR_MOVED : GameState.MOVED;
			});
			return;
		}

		BallView view = bm.view;
		BallModel target = GetBallModel(cm);
		IList<Vector3> waypoints = new List<Vector3>();
		waypoints.Add(GetWaypoint(bm.row, bm.col, view));
		if (IsSwap(bm, target))
		{
			m_isInventoryMove = Inventory.instance.selected == InventoryType.Swap;
			int row = bm.row;
			int col = bm.col;
			waypoints.Add(GetWaypoint(cm.row, cm.col, view));
			view.Swap(waypoints);
			MoveBallToAnotherCell(bm, cm.row, cm.col);
			MoveBallToAnotherCell(target, row, col);
			if (target.view != null)
			{
				target.view.ChangePosition();
			}
		}
		else if (target == null && Inventory.instance.selected == InventoryType.Teleport)
		{
			m_isInventoryMove = true;
			waypoints.Add(GetWaypoint(cm.row, cm.col, view));
			view.Teleport(waypoints);
			MoveBallToAnotherCell(bm, cm.row, cm.col);
		}
		else
		{
			IList<GamePos> path = FindPath(bm.row, bm.col, cm.row, cm.col, target != null);
			for (int i = 1; i < path.Count; i++)
				waypoints.Add(GetWaypoint(path[i].row, path[i].col, view));
			view.Move(waypoints, false);
			// A tool piece walks onto its target and acts when it arrives (Moved).
			if (target == null)
			{
				MoveBallToAnotherCell(bm, cm.row, cm.col);
			}
			else
			{
				m_toolTarget = target;
				m_toolPiece = bm as ArtefactModel;
			}
		}
	}

	/// <summary>
	/// After the move's animation: a tool piece acts on its target and is used up; invisible pieces
	/// show again; a Teleport or Swap booster is spent, and when it made no chain the player plays
	/// again (PLAYER_IDLE).
	/// </summary>
	public void Moved()
	{
		m_draggedBallModel = null;
		if (m_toolTarget != null)
		{
			UseTool(m_toolPiece, m_toolTarget);
			m_toolTarget = null;
			m_toolPiece = null;
		}
		ClearBallModifier(BallModel.BallModifier.Invisibility);
		if (m_isInventoryMove)
		{
			m_isInventoryMove = false;
			gameController.UseSelectedInventory();
			if (! gameController.isTutorial && ! MarkChains())
			{
				gameController.state = GameState.PLAYER_IDLE;
			}
		}
	}

	void UseTool(ArtefactModel tool, BallModel target)
	{
		ResetHit();
		switch (tool.type)
		{
			case ArtefactType.Brush:
				target.ModifyByArtefact(tool);
				break;
			case ArtefactType.Hammer:
				RemoveWithEffect(target, false, true, false);
				break;
			case ArtefactType.Lightning:
				RemoveColor(target.colorType);
				break;
		}
		RemoveArtefact(tool);
		EndRemoval();
	}

	public void ClearMovePosition()
	{
		if (m_targetCell != null)
		{
			m_targetCell.selected = false;
			m_targetCell = null;
		}
	}

	/// <summary>
	/// Whether the player has a ball to move: one that can be selected with a free cell beside it.
	/// </summary>
	public bool HasMovables()
	{
		int[] dRows = { 1, -1, 0, 0 };
		int[] dCols = { 0, 0, -1, 1 };
		foreach (BallModel bm in m_balls)
		{
			if (! IsBallSelectable(bm))
				continue;
			for (int d = 0; d < 4; d++)
			{
				int row = bm.row + dRows[d];
				int col = bm.col + dCols[d];
				if (IsInside(row, col) && boardCells.GetCellModel(row, col).IsForBall() && GetBallModel(row, col) == null &&
					! IsWallBetween(bm.row, bm.col, row, col))
					return true;
			}
		}
		return false;
	}

	public bool IsCellForBallExists()
	{
		return GetFreeCells(CellModel.FREE_SPAWN_POINT).Count > 0;
	}

	// chains

	static bool IsChainPiece(BallModel bm)
	{
		return bm != null && ! bm.deleted && bm.isChainBuilder && (bm.hasAllColorTypes || bm.colorType >= 0);
	}

	/// <summary>
	/// Lines boards: straight lines along a row, a column or a diagonal of length or more pieces of
	/// one colour. Shapes boards: groups of length or more pieces of one colour joined up, down,
	/// left or right. A joker takes any colour.
	/// </summary>
	IList<IList<BallModel>> FindChains(int length)
	{
		IList<IList<BallModel>> chains = new List<IList<BallModel>>();
		if (m_boardData.type == GameType.Lines)
		{
			int[] dRows = { 0, 1, 1, 1 };
			int[] dCols = { 1, 0, 1, -1 };
			for (int row = 0; row < rows; row++)
			{
				for (int col = 0; col < cols; col++)
				{
					for (int d = 0; d < 4; d++)
					{
						IList<BallModel> line = new List<BallModel>();
						int colorType = -1;
						for (int r = row, c = col; IsChainPiece(GetBallModel(r, c)); r += dRows[d], c += dCols[d])
						{
							BallModel bm = GetBallModel(r, c);
							if (! bm.hasAllColorTypes)
							{
								if (colorType >= 0 && bm.colorType != colorType)
									break;
								colorType = bm.colorType;
							}
							line.Add(bm);
						}
						// A line counts from its first piece only: a piece before it that fits
						// means the line is part of a longer one.
						BallModel before = GetBallModel(row - dRows[d], col - dCols[d]);
						bool isInside = IsChainPiece(before) && (before.hasAllColorTypes || colorType < 0 || before.colorType == colorType);
						if (line.Count >= length && ! isInside)
							chains.Add(line);
					}
				}
			}
		}
		else
		{
			for (int colorType = 0; colorType < BallColors.Count; colorType++)
			{
				bool[] visited = new bool[rows * cols];
				for (int index = 0; index < m_balls.Length; index++)
				{
					IList<BallModel> group = GetGroup(index, colorType, visited);
					bool hasColor = false;
					foreach (BallModel bm in group)
						hasColor |= ! bm.hasAllColorTypes;
					if (group.Count >= length && hasColor)
						chains.Add(group);
				}
			}
		}
		return chains;
	}

	IList<BallModel> GetGroup(int index, int colorType, bool[] visited)
	{
		IList<BallModel> group = new List<BallModel>();
		Stack<int> stack = new Stack<int>();
		stack.Push(index);
		while (stack.Count > 0)
		{
			int i = stack.Pop();
			BallModel bm = m_balls[i];
			if (visited[i] || ! IsChainPiece(bm) || ! bm.ContainsColor(colorType))
				continue;
			visited[i] = true;
			group.Add(bm);
			int row = i / cols;
			int col = i % cols;
			if (row > 0) stack.Push(i - cols);
			if (row < rows - 1) stack.Push(i + cols);
			if (col > 0) stack.Push(i - 1);
			if (col < cols - 1) stack.Push(i + 1);
		}
		return group;
	}

	static bool IsInChains(BallModel bm, IList<IList<BallModel>> chains)
	{
		foreach (IList<BallModel> chain in chains)
		{
			if (chain.Contains(bm))
				return true;
		}
		return false;
	}

	public bool MarkChains()
	{
		return MarkChains(m_boardData.parameters.chainLength);
	}

	bool MarkChains(int length)
	{
		m_chains = FindChains(length);
		return m_chains.Count > 0;
	}

	IList<BallModel> GetChainBalls()
	{
		IList<BallModel> balls = new List<BallModel>();
		foreach (IList<BallModel> chain in m_chains)
		{
			foreach (BallModel bm in chain)
			{
				if (! balls.Contains(bm))
					balls.Add(bm);
			}
		}
		return balls;
	}

	int GetChainColorType(BallModel joker)
	{
		foreach (IList<BallModel> chain in m_chains)
		{
			if (! chain.Contains(joker))
				continue;
			foreach (BallModel bm in chain)
			{
				if (! bm.hasAllColorTypes)
					return bm.colorType;
			}
		}
		return -1;
	}

	/// <summary>
	/// The marked chains pulse; returns how many balls they hold.
	/// </summary>
	public int ShowChains()
	{
		IList<BallModel> balls = GetChainBalls();
		foreach (BallModel bm in balls)
		{
			if (bm.view != null)
				bm.view.EffectInChain(0f, CHAIN_EFFECT_TIME);
		}
		return balls.Count;
	}

	/// <summary>
	/// The cells of the chains just removed flash: as a combo, as counted for the targets, or plain.
	/// </summary>
	public void HighlightChains(ComboType comboType, bool showChain)
	{
		foreach (CellModel cm in m_chainCells)
		{
			if (comboType != ComboType.None)
				cm.highlightComboShape = true;
			else if (showChain)
				cm.highlightCountedShape = true;
			else
				cm.highlightShape = true;
			boardCells.GetCell(cm.row, cm.col).ModelChanged();
		}
		m_chainCells.Clear();
	}

	int[] NewColorTypeCounts()
	{
		return new int[Mathf.Max(BallColors.Count, m_boardData.parameters.playerTargets.Length)];
	}

	void ResetHit()
	{
		m_collected = 0;
		m_colorTypesCollected = NewColorTypeCounts();
		m_monstersRemoved = 0;
		m_producers.Clear();
	}

	/// <summary>
	/// Takes a piece off the board. A piece that turns into another (Monster2, TweenBall) stays.
	/// A collected piece flies to its target and counts for its colour, unless it stands on a
	/// burning cell. Health and Skull change the player's moves, a chest gives a booster
	/// afterwards, a bomb clears the 3x3 square around it.
	/// </summary>
	void RemovePiece(BallModel bm, bool collect)
	{
		if (bm == null || bm.deleted)
			return;
		ArtefactModel am = bm as ArtefactModel;
		if (am != null && am.turnsOnDelete && am.UpdateOnDelete(this))
			return;

		bool isMonster = am != null && am.isMonster;
		if (collect && ! boardCells.GetCellModel(bm.row, bm.col).isBurning)
		{
			// Monsters keep their own kill flight.
			bm.collected = ! isMonster;
			m_collected++;
			if (bm.colorType >= 0)
				m_colorTypesCollected[bm.colorType]++;
		}
		DeletePiece(bm);

		if (am != null)
		{
			if (isMonster)
				m_monstersRemoved++;
			if (am.healthPoints != 0)
				gameController.AddPlayerHealth(am.healthPoints);
			if (am.givesInventory)
				m_producers.Add(am);
			if (am.isBomb)
			{
				foreach (BallModel other in GetAdjacentBallModels(am.row, am.col, true, false))
					RemoveWithEffect(other, false, false, true);
			}
		}
	}

	void RemoveWithEffect(BallModel bm, bool isLightning, bool isHammer, bool isBomb)
	{
		if (bm == null || bm.deleted || ! bm.isBreakable)
			return;
		if (bm.view != null)
		{
			if (isLightning)
				bm.view.lightning = true;
			if (isHammer)
				bm.view.hammer = true;
			if (isBomb)
				bm.view.bomb = true;
		}
		RemovePiece(bm, false);
	}

	void RemoveColor(int colorType)
	{
		foreach (BallModel bm in new List<BallModel>(m_balls))
		{
			if (bm != null && bm.IsShowColor() && bm.ContainsColor(colorType))
				RemoveWithEffect(bm, true, false, false);
		}
	}

	/// <summary>
	/// After pieces were removed outside a chain: pythons close up, chests give their boosters, and
	/// the game may be over.
	/// </summary>
	void EndRemoval()
	{
		m_pythons.ClearDeleted(m_boardData, this);
		if (m_producers.Count > 0)
			gameController.AddInventory(new List<BallModel>(m_producers));
		gameController.ValidateGameFinished();
	}

	/// <summary>
	/// A shot cell collects every piece in its arrows' directions up to the board's edge.
	/// </summary>
	void Shot(CellModel cm)
	{
		int[] dRows = { 1, 0, -1, 0 };
		int[] dCols = { 0, 1, 0, -1 };
		bool[] directions = cm.cellShot.directions;
		for (int d = 0; d < 4; d++)
		{
			if (! directions[d])
				continue;
			for (int row = cm.row + dRows[d], col = cm.col + dCols[d]; IsInside(row, col); row += dRows[d], col += dCols[d])
			{
				BallModel bm = GetBallModel(row, col);
				if (bm != null && bm.isBreakable)
				{
					if (bm.view != null)
						bm.view.shot = true;
					RemovePiece(bm, true);
				}
			}
		}
	}

	/// <summary>
	/// A swirl collects the 5x5 square around its cell and is used up.
	/// </summary>
	void Swirl(CellModel cm)
	{
		cm.cellSwirl.active = false;
		boardCells.GetCell(cm.row, cm.col).ModelChanged();
		for (int row = cm.row - SWIRL_RADIUS; row <= cm.row + SWIRL_RADIUS; row++)
		{
			for (int col = cm.col - SWIRL_RADIUS; col <= cm.col + SWIRL_RADIUS; col++)
			{
				BallModel bm = GetBallModel(row, col);
				if (bm != null && bm.isBreakable)
					RemovePiece(bm, true);
			}
		}
	}

	/// <summary>
	/// On a Figures board the chains that hold the figure shown; their balls fly as a figure.
	/// </summary>
	int MarkFigures()
	{
		FMatrix figure = gameController.figureMatrix;
		if (m_boardData.kind != GameKind.Figures || figure == null)
			return 0;

		int pickedFigures = 0;
		foreach (IList<BallModel> chain in m_chains)
		{
			IList<GamePos> cells = new List<GamePos>();
			foreach (BallModel bm in chain)
				cells.Add(new GamePos(bm.row, bm.col));
			IList<GamePos> found = figure.FindIn(cells, gameController.isOnLevelStrictFigures);
			if (found != null)
			{
				pickedFigures++;
				foreach (GamePos pos in found)
					GetBallModel(pos.row, pos.col).inFigure = true;
			}
		}
		return pickedFigures;
	}

	/// <summary>
	/// Removes the marked chains and scores them through GameController.OnEffectiveHit: the chain
	/// balls are collected, the plates under them picked, side pieces next to them (not from a
	/// burning cell) removed, shot and swirl cells under them fired.
	/// </summary>
	public void UpdatePlayerState(bool onPlayerMove)
	{
		if (m_chains.Count == 0)
			return;

		ResetHit();
		IList<BallModel> balls = GetChainBalls();
		int ballsReturned = 0;
		foreach (IList<BallModel> chain in m_chains)
			ballsReturned = Mathf.Max(ballsReturned, chain.Count);
		int pickedFigures = MarkFigures();
		int pickedPlates = 0;
		Vector3 center = Vector3.zero;
		m_chainCells.Clear();
		foreach (BallModel bm in balls)
		{
			CellModel cm = boardCells.GetCellModel(bm.row, bm.col);
			m_chainCells.Add(cm);
			center += boardCells.GetLocalPosition(bm.row, bm.col);
			if (cm.plate)
			{
				cm.plate = false;
				pickedPlates++;
				boardCells.GetCell(cm.row, cm.col).ModelChanged();
			}
		}
		center /= balls.Count;

		foreach (BallModel bm in balls)
		{
			RemovePiece(bm, true);
			// A joker counts for the colour of its chain.
			if (bm.hasAllColorTypes && bm.collected && GetChainColorType(bm) >= 0)
				m_colorTypesCollected[GetChainColorType(bm)]++;
		}
		bool isLines = m_boardData.type == GameType.Lines;
		foreach (BallModel bm in balls)
		{
			CellModel cm = boardCells.GetCellModel(bm.row, bm.col);
			if (cm.isBurning)
				continue;
			foreach (BallModel side in GetAdjacentBallModels(bm.row, bm.col, isLines, false))
			{
				ArtefactModel am = side as ArtefactModel;
				if (am != null && am.isChainSideRemovable)
					RemovePiece(am, false);
			}
			if (cm.cellShot.model > 0)
				Shot(cm);
			if (cm.cellSwirl.active)
				Swirl(cm);
		}
		m_pythons.ClearDeleted(m_boardData, this);

		int chainCount = m_chains.Count;
		m_chains = new List<IList<BallModel>>();
		gameController.OnEffectiveHit(ballsReturned, balls.Count, m_collected, m_colorTypesCollected, chainCount,
			m_monstersRemoved, pickedPlates, pickedFigures, onPlayerMove, center);
		if (m_producers.Count > 0)
			gameController.AddInventory(new List<BallModel>(m_producers));
	}

	// opponent

	bool HasSpawnPoint(int spawnPointType)
	{
		for (int index = 0; index < m_balls.Length; index++)
		{
			CellModel cm = boardCells.GetCellModel(index / cols, index % cols);
			if (cm.IsActive() && cm.spawnPoint == spawnPointType)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The cells without a ball that take a new piece of the spawn point type; a board without any
	/// cell of that type takes it on any free cell.
	/// </summary>
	IList<int> GetFreeCells(int spawnPointType)
	{
		if (! HasSpawnPoint(spawnPointType))
			spawnPointType = CellModel.FREE_SPAWN_POINT;
		IList<int> cells = new List<int>();
		for (int index = 0; index < m_balls.Length; index++)
		{
			if (m_balls[index] == null && boardCells.GetCellModel(index / cols, index % cols).IsForNewBall(spawnPointType))
				cells.Add(index);
		}
		return cells;
	}

	int AddNewBalls(int count, bool noAutoCollect)
	{
		int added = 0;
		for (; added < count; added++)
		{
			IList<int> cells = GetFreeCells(CellModel.SPAWN_POINT);
			if (cells.Count == 0)
				break;
			int index = cells[UnityEngine.Random.Range(0, cells.Count)];
			int row = index / cols;
			int col = index % cols;
			AddModel(new BallModel(row, col, GetNewColorType(row, col, noAutoCollect)), true);
		}
		return added;
	}

	/// <summary>
	/// The opening step adds the new balls of a turn, as every later step does.
	/// </summary>
	public int FirstOpponentStep(bool noAutoCollect)
	{
		return NextOpponentStep(noAutoCollect);
	}

	/// <summary>
	/// numAddNew new balls of numColors colours on the free ball spawn points (or free cells);
	/// returns how many were placed.
	/// </summary>
	public int NextOpponentStep(bool noAutoCollect)
	{
		return AddNewBalls(m_boardData.parameters.numAddNew, noAutoCollect);
	}

	/// <summary>
	/// The new balls of a turn after a board set up by its single tutorial step.
	/// </summary>
	public void AdditionalOpponentStep(bool noAutoCollect)
	{
		NextOpponentStep(noAutoCollect);
	}

	/// <summary>
	/// After a chain the player gets new balls when none of his balls can move any more.
	/// </summary>
	public bool EmitAdditionalBalls()
	{
		return ! HasMovables() && AddNewBalls(m_boardData.parameters.numAddNew, true) > 0;
	}

	/// <summary>
	/// The monsters of the level's queue (Terminator boards), emitted in its order.
	/// </summary>
	public int totalMonstersToEmit
	{
		get { return m_totalMonsters; }
	}

	public void InitTotalMonsters()
	{
		m_totalMonsters = m_boardData.kind == GameKind.Terminator ? m_boardData.parameters.monsterQueue.GetTotalMonstersCount() : 0;
	}

	/// <summary>
	/// Monsters still to emit: the queue less the ones emitted and the ones tutorial steps put on
	/// the board.
	/// </summary>
	int GetMonstersLeftToEmit()
	{
		return Mathf.Max(0, m_totalMonsters - m_emittedMonsters - m_tutorStepCounter.monsters.Count);
	}

	/// <summary>
	/// Monsters on the board; a python counts once.
	/// </summary>
	int GetMonstersOnBoard()
	{
		int count = m_pythons.Count;
		foreach (ArtefactModel am in GetArtefacts())
		{
			if (am.isMonster && ! am.isPython)
				count++;
		}
		return count;
	}

	public int GetTotalMonstersToCatch()
	{
		return GetMonstersOnBoard() + GetMonstersLeftToEmit();
	}

	MonsterParam GetNextMonsterParam()
	{
		MonsterQueue queue = m_boardData.parameters.monsterQueue;
		int emitted = m_emittedMonsters;
		for (int i = 0; i < queue.Count; i++)
		{
			if (emitted < queue[i].count)
				return queue[i];
			emitted -= queue[i].count;
		}
		return queue[queue.Count - 1];
	}

	/// <summary>
	/// Terminator boards: the next monsters of the queue come out, one on each free monster spawn
	/// point, or one on a free cell when the board has no monster spawn point.
	/// </summary>
	public bool EmitMonsters(bool noAutoCollect)
	{
		if (m_boardData.kind != GameKind.Terminator)
			return false;

		IList<int> cells = GetFreeCells(CellModel.MONSTER_SPAWN_POINT);
		if (! HasSpawnPoint(CellModel.MONSTER_SPAWN_POINT) && cells.Count > 1)
		{
			int index = cells[UnityEngine.Random.Range(0, cells.Count)];
			cells = new List<int> { index };
		}

		bool emitted = false;
		foreach (int index in cells)
		{
			// A python's body may already have taken the cell.
			if (GetMonstersLeftToEmit() <= 0 || m_balls[index] != null)
				continue;
			MonsterParam param = GetNextMonsterParam();
			if (ArtefactModel.IsMultiCell(param.type))
			{
				Python python = m_pythons.Add(param.type, param.length, new List<int> { index }, m_boardData, this, noAutoCollect);
				if (python.Length == 0)
					continue;
			}
			else
			{
				CreateArtefact(index / cols, index % cols, param.type, noAutoCollect);
			}
			m_emittedMonsters++;
			emitted = true;
		}
		return emitted;
	}

	/// <summary>
	/// When a chain has cleared the last monster on the board, the next ones come at once.
	/// </summary>
	public bool EmitAdditionalMonsters(bool noAutoCollect)
	{
		return m_boardData.kind == GameKind.Terminator && GetMonstersOnBoard() == 0 && EmitMonsters(noAutoCollect);
	}

	/// <summary>
	/// The cells' own pieces: a white digger on each digger spawn point and a white dragon on each
	/// dragon spawn point, put back when one has been removed. Returns how many were put.
	/// </summary>
	public int EmitMonsterArtefacts(bool noAutoCollect)
	{
		return EmitCellArtefacts(CellModel.ARTEFACT_DIGGER_SPAWN_POINT, ArtefactType.WhiteDigger) +
			EmitCellArtefacts(CellModel.ARTEFACT_DRAGON_SPAWN_POINT, ArtefactType.WhiteDragon);
	}

	public void AddCellArtefacts()
	{
		EmitMonsterArtefacts(true);
	}

	int EmitCellArtefacts(int spawnPoint, ArtefactType type)
	{
		int points = 0;
		IList<int> cells = new List<int>();
		for (int index = 0; index < m_balls.Length; index++)
		{
			CellModel cm = boardCells.GetCellModel(index / cols, index % cols);
			if (cm.IsActive() && cm.spawnPoint == spawnPoint)
			{
				points++;
				if (m_balls[index] == null && cm.IsForNewBall(spawnPoint))
					cells.Add(index);
			}
		}
		int count = 0;
		foreach (ArtefactModel am in GetArtefacts())
		{
			if (am.type == type)
				count++;
		}

		int added = 0;
		for (; count + added < points && cells.Count > 0; added++)
		{
			int i = UnityEngine.Random.Range(0, cells.Count);
			CreateArtefact(cells[i] / cols, cells[i] % cols, type, true);
			cells.RemoveAt(i);
		}
		return added;
	}

	// pieces' turn

	/// <summary>
	/// Every piece takes its step (after a chain only chameleons act), pythons move, then movers
	/// turn to a free side.
	/// </summary>
	public void UpdateArtefactsOnStep(bool isPlayerSuccess)
	{
		int removedPlates = 0;
		foreach (ArtefactModel am in GetArtefacts())
		{
			if (! am.deleted && ! am.isPython)
				am.StepUpdate(m_boardData, this, isPlayerSuccess, ref removedPlates);
		}
		m_pythons.StepUpdate(m_boardData, this, isPlayerSuccess);
		m_pythons.ClearDeleted(m_boardData, this);
		UpdateArtefactsAfterOpponentStep();
	}

	/// <summary>
	/// After new pieces came: movers turn to a free side, new chameleons take a neighbour's colour.
	/// </summary>
	public void UpdateArtefactsAfterOpponentStep()
	{
		foreach (ArtefactModel am in GetArtefacts())
		{
			if (am.isPython)
				continue;
			am.AfterStepUpdate(m_boardData, this);
			am.PostInit(m_boardData, this);
		}
	}

	// boosters

	bool IsBallInventory(InventoryItem item)
	{
		return item.isRecolor || item.type == InventoryType.Hammer || item.type == InventoryType.Lightning ||
			item.type == InventoryType.SuperBrush || item.type == InventoryType.Invisibility;
	}

	bool CanUseInventoryOn(InventoryItem item, BallModel bm)
	{
		switch (item.type)
		{
			case InventoryType.Hammer:
				return bm.isBreakable;
			case InventoryType.Lightning:
				return bm.isBreakable && bm.IsShowColor();
			case InventoryType.SuperBrush:
				return bm.colorType >= 0 && bm.IsShowColor();
		}
		return bm.CanBeModifiedByInventory(item);
	}

	public void SetInventoryTarget(int row, int col)
	{
		m_inventoryRow = row;
		m_inventoryCol = col;
	}

	/// <summary>
	/// The Reducer takes chains one ball shorter than the level's; it can be used while there is one.
	/// </summary>
	public bool CanUseReducer()
	{
		return m_boardData.parameters.chainLength > 2 && FindChains(m_boardData.parameters.chainLength - 1).Count > 0;
	}

	/// <summary>
	/// The Bomb needs a piece it can break in the 3x3 square around the cell; that cell becomes the
	/// booster's target (CellView.BombClick starts the booster's move right after).
	/// </summary>
	public bool CanUseBomb(int row, int col)
	{
		foreach (BallModel bm in GetBombArea(row, col))
		{
			if (bm.isBreakable)
			{
				SetInventoryTarget(row, col);
				return true;
			}
		}
		return false;
	}

	IList<BallModel> GetBombArea(int row, int col)
	{
		IList<BallModel> area = GetAdjacentBallModels(row, col, true, false);
		BallModel bm = GetBallModel(row, col);
		if (bm != null && ! bm.deleted)
			area.Add(bm);
		return area;
	}

	/// <summary>
	/// The booster goes to its target: the targets pulse for a moment (INVENTORY_MOVING), then
	/// INVENTORY_MOVED lets GameController call UseInventory; the TUTOR_ states in a tutorial.
	/// </summary>
	public void MoveInventory()
	{
		bool isTutorial = gameController.state == GameState.TUTOR_INVENTORY_START_MOVE;
		GameState moving = isTutorial ? GameState.TUTOR_INVENTORY_MOVING : GameState.INVENTORY_MOVING;
		GameState moved = isTutorial ? GameState.TUTOR_INVENTORY_MOVED : GameState.INVENTORY_MOVED;
		gameController.state = moving;

		InventoryType? type = Inventory.instance.selected;
		IList<BallModel> targets = type == InventoryType.Bomb ? GetBombArea(m_inventoryRow, m_inventoryCol) : new List<BallModel>();
		BallModel bm = GetBallModel(m_inventoryRow, m_inventoryCol);
		if (type != InventoryType.Bomb && bm != null)
			targets.Add(bm);
		foreach (BallModel target in targets)
		{
			if (target.view != null)
				target.view.EffectInChain(0f, INVENTORY_MOVE_TIME);
		}

		// A booster put away meanwhile leaves the state alone.
		LeanTween.delayedCall(gameObject, INVENTORY_MOVE_TIME, () => {
			if (gameController.state == moving)
				gameController.state = moved;
		});
	}

	/// <summary>
	/// The selected booster acts on its target and is spent. Hammer breaks the piece, Bomb the
	/// 3x3 square, Lightning every piece of the target's colour; Brush paints the ball and
	/// SuperBrush the pieces around it in its colour; Invisibility makes the piece see-through
	/// for the next move; Flag closes the cell to new and moving pieces; Reducer takes the chains
	/// one ball shorter. A chain the booster makes is taken at once.
	/// </summary>
	public void UseInventory()
	{
		InventoryItem item = Inventory.instance.selectedItem;
		if (item == null)
			return;

		ResetHit();
		int row = m_inventoryRow;
		int col = m_inventoryCol;
		BallModel bm = GetBallModel(row, col);
		bool isChainMade = false;
		switch (item.type)
		{
			case InventoryType.Hammer:
				RemoveWithEffect(bm, false, true, false);
				break;
			case InventoryType.Bomb:
				boardCells.GetCell(row, col).Unhighlight();
				foreach (BallModel target in GetBombArea(row, col))
					RemoveWithEffect(target, false, false, true);
				break;
			case InventoryType.Lightning:
				if (bm != null)
					RemoveColor(bm.colorType);
				break;
			case InventoryType.SuperBrush:
				if (bm != null)
				{
					ArtefactModel brush = new ArtefactModel(row, col, ArtefactType.Brush, bm.colorType);
					foreach (BallModel other in GetAdjacentBallModels(row, col, true, false))
					{
						if (other.canBeRecolored)
							other.ModifyByArtefact(brush);
					}
					isChainMade = MarkChains();
				}
				break;
			case InventoryType.Flag:
				boardCells.GetCellModel(row, col).flag = true;
				boardCells.GetCell(row, col).ModelChanged();
				break;
			case InventoryType.Reducer:
				isChainMade = MarkChains(m_boardData.parameters.chainLength - 1);
				break;
			default:
				if (bm != null && bm.CanBeModifiedByInventory(item))
				{
					bm.ModifyByInventory(item);
					isChainMade = item.isRecolor && MarkChains();
				}
				break;
		}
		gameController.UseSelectedInventory();
		m_inventoryRow = -1;
		m_inventoryCol = -1;
		if (isChainMade)
		{
			UpdatePlayerState(true);
		}
		else
		{
			EndRemoval();
		}
	}

	public void ClearBallModifier(BallModel.BallModifier? modifier)
	{
		foreach (BallModel bm in m_balls)
		{
			if (bm != null && bm.view != null)
				bm.ClearModifier(modifier);
		}
	}

	/// <summary>
	/// A chest's booster goes into the player's stock.
	/// </summary>
	public void MoveInventoryToShop(BallModel producer, InventoryType type)
	{
		Inventory.instance.AddAndSave(type, 1, true);
		gameController.FlyText("+1 " + Inventory.instance.Get(type).label, false, true);
	}

	// tutorial

	static BallModel FromRecord(IDictionary<string, object> dict)
	{
		int row = Helper.ToInt(dict["r"]);
		int col = Helper.ToInt(dict["c"]);
		int colorType = dict.ContainsKey("ct") ? Helper.ToInt(dict["ct"]) : -1;
		if (! dict.ContainsKey("at"))
			return new BallModel(row, col, colorType);

		// The defaults ArtefactModel.ToDict leaves out.
		return new ArtefactModel(row, col, Helper.ToEnum<ArtefactType>(dict["at"].ToString()), colorType,
			dict.ContainsKey("a") ? Helper.ToInt(dict["a"]) : 0,
			dict.ContainsKey("nct") ? Helper.ToInt(dict["nct"]) : -1,
			dict.ContainsKey("dir") ? Helper.ToEnum<Direction>(dict["dir"].ToString()) : Direction.Top);
	}

	/// <summary>
	/// Puts the current tutorial step on the board: its cell marks, its booster (for this level
	/// only), the pieces it has on cells that are empty (they fly in) and its pythons. Returns true
	/// when pieces came.
	/// </summary>
	public bool UpdateFromTutorial()
	{
		Tutorial tutorial = gameController.tutorial;
		TutorialStep step = tutorial == null ? null : tutorial.currentStep;
		if (step == null || step.dict == null)
			return false;

		IDictionary<string, object> dict = step.dict;
		boardCells.UpdateFromTutorial(dict.ContainsKey("cells") ? dict["cells"] as IList<object> : null);
		if (step.inventory != null)
		{
			Inventory.instance.AddVirtualAndSave(step.inventory.Value, step.inventoryToAdd);
		}

		bool launched = false;
		if (dict.ContainsKey("balls"))
		{
			foreach (object o in (IList<object>)dict["balls"])
			{
				BallModel bm = FromRecord(o as IDictionary<string, object>);
				if (GetBallModel(bm.row, bm.col) != null)
					continue;
				ArtefactModel am = bm as ArtefactModel;
				if (am != null)
				{
					if (am.nextColorType < 0)
						am.Init(m_boardData, this);
					if (am.colorType < 0)
						am.NeedPostInit();
				}
				AddModel(bm, true);
				// Pythons.FromList counts the heads of the pythons.
				if (am == null || ! am.isPython)
					m_tutorStepCounter.Add(bm);
				launched = true;
			}
		}
		if (dict.ContainsKey("pythons"))
		{
			m_pythons.FromList(this, (IList<object>)dict["pythons"], m_tutorStepCounter);
		}
		foreach (ArtefactModel am in GetArtefacts())
			am.PostInit(m_boardData, this);
		return launched;
	}

	/// <summary>
	/// At the tutorial's end its monsters count as emitted from the queue.
	/// </summary>
	public void ClearTutorStepCounter()
	{
		m_emittedMonsters += m_tutorStepCounter.monsters.Count;
		m_tutorStepCounter.Clear();
	}

	// game

	/// <summary>
	/// Empties the board: the views go at once; selection, drag, chains and pythons are dropped.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < m_balls.Length; i++)
		{
			if (m_balls[i] != null)
			{
				DestroyView(m_balls[i]);
				m_balls[i] = null;
			}
		}
		m_pythons.Clear();
		m_selectedBallModel = null;
		m_draggedBallModel = null;
		m_targetCell = null;
		m_toolTarget = null;
		m_toolPiece = null;
		m_isInventoryMove = false;
		m_chains = new List<IList<BallModel>>();
		m_chainCells.Clear();
	}

	/// <summary>
	/// A new empty grid for GameController.boardData; Terminator boards are played with warriors,
	/// the others with dwellers.
	/// </summary>
	public void InitNewGame()
	{
		m_boardData = gameController.boardData;
		m_balls = new BallModel[m_boardData.rows * m_boardData.cols];
		m_isWarrior = m_boardData.kind == GameKind.Terminator;
		m_emittedMonsters = 0;
		m_totalMonsters = 0;
		m_tutorStepCounter.Clear();
	}

	/// <summary>
	/// {"balls": [BallModel/ArtefactModel.ToDict, ...], "pythons": [Python.ToDict, ...],
	/// "em": monsters emitted}.
	/// </summary>
	public object ToDict()
	{
		List<object> balls = new List<object>();
		foreach (BallModel bm in m_balls)
		{
			if (bm != null && ! bm.deleted)
				balls.Add(bm.ToDict());
		}
		IDictionary<string, object> dict = new Dictionary<string, object>();
		dict["balls"] = balls;
		dict["pythons"] = new List<object>(m_pythons.ToArray());
		dict["em"] = m_emittedMonsters;
		return dict;
	}

	/// <summary>
	/// Restores a saved board: the pieces stand on their cells at once, without flying in.
	/// </summary>
	public void FromDict(IDictionary<string, object> dict)
	{
		Clear();
		foreach (object o in (IList<object>)dict["balls"])
			AddModel(FromRecord(o as IDictionary<string, object>), false);
		if (dict.ContainsKey("pythons"))
			m_pythons.FromList(this, (IList<object>)dict["pythons"], null);
		if (dict.ContainsKey("em"))
			m_emittedMonsters = Helper.ToInt(dict["em"]);
	}
}
