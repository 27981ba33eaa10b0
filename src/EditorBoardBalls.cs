using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The balls and pieces of the tutorial editor's board with their views, and the pythons among them: the editor twin
/// of the game's BoardBalls, on the object tagged EditorBoard beside EditorBoardCells. Each tutorial step holds its
/// whole board in its dict under the keys the game's BoardBalls.UpdateFromTutorial reads: "cells"
/// (EditorBoardCells.ToArray), "balls" (EditorBallModel.ToDict) and "pythons" (EditorPythons.ToArray).
/// </summary>
public class EditorBoardBalls : MonoBehaviour
{
	/// <summary>
	/// Z of the pieces in the board's space: over the cell marks, under the source and target marks.
	/// </summary>
	public const float LAYER_BALL = -1.5f;

	public const string KEY_CELLS = "cells";
	public const string KEY_BALLS = "balls";
	public const string KEY_PYTHONS = "pythons";

	public GameObject ballPrefab;
	public GameObject artefactPrefab;
	/// <summary>
	/// Indexed by (int)ArtefactType; a missing entry takes artefactPrefab.
	/// </summary>
	public GameObject[] artefactPrefabs;

	EditorBoardCells m_boardCells;
	EditorPythons m_pythons;
	// row * cols + col, made with the first piece
	EditorBallModel[] m_balls;
	// the piece the Move action has picked up
	EditorBallModel m_movingModel;
	// the board as an empty step showed it, so that an untouched empty step stays empty
	string m_emptyStepState;
	int m_totalEmittedMonsters;

	void Awake()
	{
		m_boardCells = GetComponent<EditorBoardCells>();
		m_pythons = new EditorPythons(this);
	}

	public EditorBoardCells boardCells
	{
		get { return m_boardCells; }
	}

	/// <summary>
	/// Monsters put on the board with the Monsters tool since the tutorial editor opened.
	/// </summary>
	public int totalEmittedMonsters
	{
		get { return m_totalEmittedMonsters; }
	}

	public void IncreaseTotalEmittedMonsters(int delta)
	{
		m_totalEmittedMonsters += delta;
	}

	/// <summary>
	/// May come before Awake (the editor clears a board it never showed).
	/// </summary>
	public void Clear()
	{
		ClearBalls();
		m_emptyStepState = null;
		m_totalEmittedMonsters = 0;
	}

	void ClearBalls()
	{
		if (m_balls != null)
		{
			foreach (var bm in m_balls)
			{
				if (bm != null)
					DestroyView(bm);
			}
			m_balls = null;
		}
		if (m_pythons != null)
			m_pythons.Clear();
		m_movingModel = null;
	}

	public EditorBallModel GetBallModel(EditorCellModel cellModel)
	{
		return GetBallModel(cellModel.row, cellModel.col);
	}

	public EditorBallModel GetBallModel(int row, int col)
	{
		if (m_balls == null || row < 0 || row >= m_boardCells.rows || col < 0 || col >= m_boardCells.cols)
			return null;
		return m_balls[row * m_boardCells.cols + col];
	}

	public int GetBallColorCount(EditorCellView cell)
	{
		EditorBallModel bm = GetBallModel(cell.model);
		return bm == null ? 0 : bm.colorCount;
	}

	/// <summary>
	/// Puts bm into (row, col) of the grid and empties its old slot only if that still holds bm, so pieces that move
	/// into each other's cells may move in any order. Called by EditorBallModel.UpdatePosition before it moves.
	/// </summary>
	public void MoveBallToAnotherCell(EditorBallModel bm, int row, int col)
	{
		int cols = m_boardCells.cols;
		if (m_balls[bm.row * cols + bm.col] == bm)
			m_balls[bm.row * cols + bm.col] = null;
		m_balls[row * cols + col] = bm;
	}

	public EditorBallModel MakeArtefactModel(int row, int col, int colorType, ArtefactType type)
	{
		EditorBallModel bm = new EditorBallModel(this, row, col, type, colorType);
		AddModel(bm);
		return bm;
	}

	void AddModel(EditorBallModel bm)
	{
		if (m_balls == null)
			m_balls = new EditorBallModel[m_boardCells.rows * m_boardCells.cols];
		m_balls[bm.row * m_boardCells.cols + bm.col] = bm;
	}

	public void AddView(EditorBallModel bm)
	{
		GameObject prefab = ballPrefab;
		if (bm.isArtefact)
		{
			int i = (int)bm.type;
			prefab = artefactPrefabs != null && i < artefactPrefabs.Length && artefactPrefabs[i] != null ? artefactPrefabs[i] : artefactPrefab;
		}
		if (prefab == null)
			return;

		GameObject view = Instantiate(prefab) as GameObject;
		view.transform.parent = transform;
		bm.view = view.transform;
		bm.UpdateView();
	}

	void DestroyView(EditorBallModel bm)
	{
		if (bm.view != null)
		{
			Destroy(bm.view.gameObject);
			bm.view = null;
		}
	}

	public void DeleteModel(EditorBallModel bm)
	{
		int i = bm.row * m_boardCells.cols + bm.col;
		if (m_balls != null && m_balls[i] == bm)
			m_balls[i] = null;
		DestroyView(bm);
		if (m_movingModel == bm)
			m_movingModel = null;
	}

	public void DeleteModels(IList<EditorBallModel> models)
	{
		foreach (var bm in models)
			DeleteModel(bm);
	}

	/// <summary>
	/// A python piece goes with the rest of its chain behind it.
	/// </summary>
	void Delete(EditorBallModel bm)
	{
		if (bm == null)
			return;
		if (bm.isPython)
			m_pythons.Delete(bm, this);
		else
			DeleteModel(bm);
	}

	void Place(EditorBallModel bm)
	{
		AddModel(bm);
		AddView(bm);
	}

	/// <summary>
	/// A click on a cell with a ball tool of GUITutorial (the cell marks are EditorBoardCells' part): Balls, Monsters
	/// and Artefacts put their piece on a cell (in place of what was there), Colors paints a piece, Actions act on
	/// the piece of the cell or on the board.
	/// </summary>
	public void ApplyTutorialTool(EditorCellView cell, TutorialToolData toolData)
	{
		EditorCellModel cm = cell.model;
		EditorBallModel bm = GetBallModel(cm);
		switch (toolData.tool)
		{
			case EditorTutorialTool.Balls:
				if (cm.IsActive())
				{
					Delete(bm);
					Place(new EditorBallModel(this, cm.row, cm.col, toolData.colorType));
				}
				break;

			case EditorTutorialTool.Monsters:
			case EditorTutorialTool.Artefacts:
				if (cm.IsActive())
				{
					Delete(bm);
					EditorBallModel piece = new EditorBallModel(this, cm.row, cm.col, toolData.artefactType,
						ArtefactModel.HasColorType(toolData.artefactType) ? toolData.colorType : -1);
					if (piece.hasHorizontalDirection)
						piece.direction = piece.backDirection = Direction.Right;
					Place(piece);
					// A python piece joins the chain whose tail is next to it.
					if (piece.isPython)
						m_pythons.Add(piece);
					if (toolData.tool == EditorTutorialTool.Monsters)
						IncreaseTotalEmittedMonsters(1);
				}
				break;

			case EditorTutorialTool.Colors:
				if (bm != null)
				{
					if (toolData.colorIndex == 1 && bm.hasNextColorType)
						bm.nextColorType = toolData.colorType;
					else if (bm.hasColorType)
						bm.colorType = toolData.colorType;
					bm.UpdateView();
				}
				break;

			case EditorTutorialTool.Actions:
				ApplyAction(cm, bm, toolData.action);
				break;
		}
	}

	void ApplyAction(EditorCellModel cm, EditorBallModel bm, EditorTutorialAction action)
	{
		switch (action)
		{
			case EditorTutorialAction.Delete:
				Delete(bm);
				break;

			case EditorTutorialAction.Rotate:
				if (bm == null)
					break;
				// A python turns its head only; a digger or dragon turns round.
				if (bm.isPython)
					m_pythons.Rotate(bm);
				else if (bm.hasHorizontalDirection)
					bm.direction = ArtefactModel.GetOppositeDirection(bm.direction);
				else if (bm.hasDirection)
					bm.direction = ArtefactModel.GetNextClockwiseDirection(bm.direction);
				bm.UpdateView();
				break;

			case EditorTutorialAction.MoveAuto:
				// A python moves as it does in the game (eats, grows, turns); another piece steps one cell ahead.
				if (bm == null)
					break;
				if (bm.isPython)
				{
					m_pythons.MoveAuto(bm);
				}
				else if (bm.hasDirection || bm.hasHorizontalDirection)
				{
					int row = bm.row + (bm.direction == Direction.Top ? 1 : bm.direction == Direction.Bottom ? -1 : 0);
					int col = bm.col + (bm.direction == Direction.Right ? 1 : bm.direction == Direction.Left ? -1 : 0);
					if (bm.CanMoveFromTo(bm.row, row, bm.col, col, false))
						bm.MoveByHand(row, col);
				}
				break;

			case EditorTutorialAction.Move:
				// The first click picks a piece up, a click on an empty cell puts it down there. Python pieces keep
				// to their chain.
				if (bm != null && !bm.isPython)
				{
					m_movingModel = bm;
				}
				else if (bm == null && m_movingModel != null && cm.IsActive())
				{
					m_movingModel.MoveByHand(cm.row, cm.col);
					m_movingModel = null;
				}
				break;

			case EditorTutorialAction.Mark:
				if (bm != null)
				{
					bm.marked = !bm.marked;
					bm.UpdateView();
				}
				break;

			case EditorTutorialAction.DeleteMarked:
				// The pythons close up over their marked pieces first; then the marked pieces go.
				List<EditorBallModel> marked = new List<EditorBallModel>();
				if (m_balls != null)
				{
					foreach (var b in m_balls)
					{
						if (b != null && b.marked)
							marked.Add(b);
					}
				}
				m_pythons.DeleteMarked();
				DeleteModels(marked);
				break;

			case EditorTutorialAction.MoveCellsForward:
			case EditorTutorialAction.MoveCellsBack:
				m_boardCells.MoveCells(this, action == EditorTutorialAction.MoveCellsBack);
				break;
		}
	}

	/// <summary>
	/// Stores the board into the step. An empty step whose board was not touched stays empty: in the game it leaves
	/// the board as the steps before made it.
	/// </summary>
	public void UpdateTutorialStep(TutorialStep step)
	{
		if (step == null)
			return;

		IDictionary<string, object> state = GetBoardState();
		if (step.dict == null && MiniJSON.Json.Serialize(state) == m_emptyStepState)
			return;

		foreach (var pair in state)
			GUITutorial.SetStepValue(step, pair.Key, pair.Value);
	}

	/// <summary>
	/// Shows the board the step holds; an empty step shows the board as it is.
	/// </summary>
	public void ShowTutorialStep(TutorialStep step)
	{
		IDictionary<string, object> dict = step == null ? null : step.dict;
		if (dict == null)
		{
			m_emptyStepState = MiniJSON.Json.Serialize(GetBoardState());
			return;
		}

		m_emptyStepState = null;
		ClearBalls();
		m_boardCells.ClearTutorialData();
		if (dict.ContainsKey(KEY_CELLS))
			m_boardCells.FromList(dict[KEY_CELLS] as IList<object>);
		if (dict.ContainsKey(KEY_BALLS))
		{
			foreach (object o in (IList<object>)dict[KEY_BALLS])
				Place(FromDict(o as IDictionary<string, object>));
		}
		if (dict.ContainsKey(KEY_PYTHONS))
			m_pythons.FromList(this, (IList<object>)dict[KEY_PYTHONS]);
	}

	/// <summary>
	/// The board's keys for a step; a key with nothing to keep has null.
	/// </summary>
	IDictionary<string, object> GetBoardState()
	{
		List<object> balls = new List<object>();
		if (m_balls != null)
		{
			foreach (var bm in m_balls)
			{
				if (bm != null)
					balls.Add(bm.ToDict());
			}
		}
		IDictionary<string, object>[] cells = m_boardCells.ToArray();
		IDictionary<string, object>[] pythons = m_pythons.ToArray();

		IDictionary<string, object> state = new Dictionary<string, object>();
		state[KEY_CELLS] = cells == null ? null : new List<object>(cells);
		state[KEY_BALLS] = balls.Count == 0 ? null : balls;
		state[KEY_PYTHONS] = pythons == null ? null : new List<object>(pythons);
		return state;
	}

	/// <summary>
	/// A piece as EditorBallModel.ToDict (or the game) saved it: no "at" is a plain ball, no "dir" is Top.
	/// </summary>
	EditorBallModel FromDict(IDictionary<string, object> dict)
	{
		int row = Helper.ToInt(dict["r"]);
		int col = Helper.ToInt(dict["c"]);
		int colorType = dict.ContainsKey("ct") ? Helper.ToInt(dict["ct"]) : -1;
		if (!dict.ContainsKey("at"))
			return new EditorBallModel(this, row, col, colorType);

		EditorBallModel bm = new EditorBallModel(this, row, col, Helper.ToEnum<ArtefactType>(dict["at"].ToString()), colorType);
		if (dict.ContainsKey("nct"))
			bm.nextColorType = Helper.ToInt(dict["nct"]);
		bm.direction = bm.backDirection = dict.ContainsKey("dir") ? Helper.ToEnum<Direction>(dict["dir"].ToString()) : Direction.Top;
		return bm;
	}
}
