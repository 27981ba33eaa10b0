using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// The game scene's commands and show lines: "cell ROW COL" taps a board cell (the mouse goes down and up at the
/// cell's screen point through the main camera, so the cells' own input sees it), "dragcell R1 C1 R2 C2" drags from
/// one cell to another (on the game board the ball, which hovers above the finger, is dropped on the second cell),
/// "board" prints the board (the game's, or the editor's on the editor screen); show adds the screen, the game's state
/// (with the figure to build on a Figures level) and, on the map, the level and the checkpoints that can be tapped.
/// </summary>
public partial class GameHost
{
	/// <summary>A letter per ball colour, in BallColors' order: red, violet, yellow, blue, orange, cyan, pink, green.</summary>
	private const string COLORS = "rvybocpg";

	partial void RunGameCommand(string[] words, TextWriter w, ref bool handled)
	{
		switch (words[0])
		{
			case "cell":
				handled = true;
				Vector3 point;
				if (CellPoint(w, Int(words[1]), Int(words[2]), out point)) Tap(point);
				break;
			case "dragcell":
				handled = true;
				Vector3 from, to;
				if (CellPoint(w, Int(words[1]), Int(words[2]), out from) && CellPoint(w, Int(words[3]), Int(words[4]), out to))
				{
					// On the game board the dragged ball hovers 0.8 above the finger, its x spread out from the middle
					// (CellView m_shift, SmartXCoord), and lands where it is: the finger stops under the cell.
					BoardCells cells = GameObject.FindWithTag("Board") == null ? null : GameObject.FindWithTag("Board").GetComponent<BoardCells>();
					if (cells != null)
					{
						Vector3 cell = cells.GetPosition(Int(words[3]), Int(words[4])) - new Vector3(0f, 0.8f, 0f);
						cell.x /= 1f + 0.8f / cells.halfDist;
						to = Camera.main.WorldToScreenPoint(cell);
					}
					// a finger moves a few pixels a frame: a ball is picked up only while the finger is still on its cell
					Drag(from, to, Mathf.Max(DRAG_STEPS, (int)(Vector3.Distance(from, to) / 8f)));
				}
				break;
			case "board":
				handled = true;
				if (GameObject.FindWithTag("EditorBoard") != null) DescribeEditorBoard(w);
				else DescribeBoard(w);
				break;
		}
	}

	/// <summary>The screen point of a cell of the board on the screen (the editor's on the editor screen).</summary>
	private static bool CellPoint(TextWriter w, int row, int col, out Vector3 point)
	{
		point = Vector3.zero;
		GameObject board = GameObject.FindWithTag("Board");
		EditorBoardCells editor = board == null ? Found<EditorBoardCells>("EditorBoard") : null;
		BoardData data = board != null ? CommonSpace.instance.gameController.boardData : editor != null ? Found<EditorController>("EditorController").boardData : null;
		if (data == null || (board != null && !board.GetComponent<BoardCells>().IsCellsExist()))
		{
			w.WriteLine("cell: no board on the screen");
			return false;
		}
		if (row < 0 || row >= data.rows || col < 0 || col >= data.cols)
		{
			w.WriteLine("cell: the board is " + data.rows + "x" + data.cols + ", it has no cell " + row + " " + col);
			return false;
		}
		point = Camera.main.WorldToScreenPoint(board != null ? board.GetComponent<BoardCells>().GetPosition(row, col) : editor.GetPosition(row, col));
		return true;
	}

	private static T Found<T>(string tag) where T : Component
	{
		GameObject go = GameObject.FindWithTag(tag);
		return go == null ? null : go.GetComponent<T>();
	}

	/// <summary>
	/// One line a row, top row first: "." an empty cell, "#" a hole, a small letter a ball of that colour, a capital a
	/// coloured piece, "*" a piece without colour; then the pieces, the cells with more than a floor and the hint path.
	/// </summary>
	private static void DescribeBoard(TextWriter w)
	{
		GameObject go = GameObject.FindWithTag("Board");
		BoardCells cells = go == null ? null : go.GetComponent<BoardCells>();
		if (cells == null || !cells.IsCellsExist())
		{
			w.WriteLine("board: no board on the screen");
			return;
		}
		BoardBalls balls = go.GetComponent<BoardBalls>();
		BoardData data = CommonSpace.instance.gameController.boardData;
		w.WriteLine("board " + data.rows + "x" + data.cols + " (colours " + COLORS + ")");
		List<string> pieces = new List<string>();
		List<string> marks = new List<string>();
		for (int r = data.rows - 1; r >= 0; r--)
		{
			StringBuilder line = new StringBuilder(r.ToString().PadLeft(2) + " ");
			for (int c = 0; c < data.cols; c++)
			{
				CellModel cell = cells.GetCellModel(r, c);
				BallModel ball = balls.GetBallModel(r, c);
				ArtefactModel piece = ball as ArtefactModel;
				char color = ball != null && ball.colorType >= 0 && ball.colorType < COLORS.Length ? COLORS[ball.colorType] : '*';
				line.Append(' ').Append(cell.IsHole() ? '#' : ball == null ? '.' : piece == null ? color : char.ToUpperInvariant(color));
				string at = r + "," + c + " ";
				if (piece != null) pieces.Add(at + piece.type + (ball.selected ? " selected" : ""));
				else if (ball != null && ball.selected) pieces.Add(at + "ball selected");
				string mark = (cell.flag ? " flag" : "") + (cell.plate ? " plate" : "") + (cell.isLocking ? " locking" : "") + (cell.isBurning ? " burning" : "")
					+ (cell.direction != Direction.None ? " arrow " + cell.direction : "") + (cell.cellShot.model > 0 ? " shot" : "") + (cell.cellSwirl.active ? " swirl" : "")
					+ (cell.tutorSource > 0 ? " source" : "") + (cell.tutorTarget > 0 ? " target" : "");
				if (mark.Length > 0 && !cell.IsHole()) marks.Add(at.TrimEnd() + mark);
			}
			w.WriteLine(line.ToString());
		}
		w.WriteLine("    " + Columns(data.cols));
		if (pieces.Count > 0) w.WriteLine("pieces: " + string.Join("; ", pieces.ToArray()));
		if (marks.Count > 0) w.WriteLine("cells: " + string.Join("; ", marks.ToArray()));
		// the hint path the player sees (BoardCells.m_hintPath's quads), as the cells it crosses
		object hint = typeof(BoardCells).GetField("m_hintPath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cells);
		IList<GameObject> path = hint == null ? null : (IList<GameObject>)typeof(PathRenderer).GetField("m_path", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hint);
		if (path != null && path.Count > 1) w.WriteLine("hint: " + PathCell(cells, data, path[0]) + " -> " + PathCell(cells, data, path[path.Count - 1]) + " (" + path.Count + " cells)");
	}

	private static string PathCell(BoardCells cells, BoardData data, GameObject quad)
	{
		for (int r = 0; r < data.rows; r++)
			for (int c = 0; c < data.cols; c++)
				if (Vector2.Distance(cells.GetLocalPosition(r, c), quad.transform.localPosition) < 0.01f) return r + "," + c;
		return "?";
	}

	/// <summary>The editor's board: one line a row, top row first, a cell's modified type a digit (0 hole, 1 cell, 3 locking, 4 burning).</summary>
	private static void DescribeEditorBoard(TextWriter w)
	{
		EditorController editor = Found<EditorController>("EditorController");
		BoardData data = editor == null ? null : editor.boardData;
		if (data == null)
		{
			w.WriteLine("board: no level in the editor");
			return;
		}
		EditorBoardCells cells = Found<EditorBoardCells>("EditorBoard");
		w.WriteLine("editor board " + data.rows + "x" + data.cols + " \"" + data.name + "\"");
		for (int r = data.rows - 1; r >= 0; r--)
		{
			StringBuilder line = new StringBuilder(r.ToString().PadLeft(2) + " ");
			for (int c = 0; c < data.cols; c++)
			{
				line.Append(' ').Append(cells.GetCellModel(r, c).modifiedType);
			}
			w.WriteLine(line.ToString());
		}
		w.WriteLine("    " + Columns(data.cols));
	}

	private static string Columns(int cols)
	{
		StringBuilder line = new StringBuilder();
		for (int c = 0; c < cols; c++) line.Append(' ').Append(c % 10);
		return line.ToString();
	}

	partial void DescribeGame(TextWriter w)
	{
		MenuController menu = MenuController.instance;
		if (menu == null || menu.currentScreenContainer == null)
		{
			return;
		}
		string screen = menu.currentScreenContainer.tag.Replace("Container", "");
		w.WriteLine("screen: " + screen + (Settings.isFullVersion ? "  (full version)" : ""));
		GameController game = CommonSpace.instance.gameController;
		if (screen == "Game" && game.boardData != null)
		{
			ScoreValues score = game.GetScoreValues();
			w.WriteLine("game: level " + game.levelNum + " " + game.boardData.typeKindString + " \"" + game.boardData.name + "\"  state " + game.state
				+ "  moves " + score.playerTotalMoves + "  attempts " + score.playerAttempts + (game.isTutorial ? "  tutorial" : ""));
			FMatrix figure = game.boardData.kind == GameKind.Figures ? game.figureMatrix : null;
			if (figure != null)
			{
				// the figure the FigureView draws, as row,col cells of its matrix
				StringBuilder cells = new StringBuilder("figure to build " + figure.key + ":");
				for (int i = 0; i < figure.count; i++)
				{
					int row, col;
					figure.GetPos(i, out row, out col);
					cells.Append(' ').Append(row).Append(',').Append(col);
				}
				w.WriteLine(cells.ToString());
			}
		}
		if (screen == "Map")
		{
			DescribeMap(w);
		}
	}

	/// <summary>The current level, lives and the checkpoints in front (those a tap can open) with their screen points.</summary>
	private static void DescribeMap(TextWriter w)
	{
		w.WriteLine("map: current level " + CommonSpace.instance.mapModel.GetCurrentLevelNum() + "  lives " + CommonSpace.instance.livesSystem.lives);
		GameObject ground = GameObject.FindWithTag("MapGround");
		if (ground == null)
		{
			return;
		}
		foreach (Transform root in ground.transform)
		{
			foreach (Transform point in root)
			{
				if (!point.name.StartsWith("point_") || point.position.z >= -4f) continue;
				Transform num = point.Find("LevelNum");
				string level = num == null ? "" : num.GetComponent<TextMesh>().text.Trim();
				Transform stars = point.Find("LevelStars");
				int missing = 0;
				if (stars != null) foreach (Transform star in stars) if (star.gameObject.activeSelf) missing++;
				Vector3 screen = Camera.main.WorldToScreenPoint(point.position);
				w.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0} level {1} {2}{3} at {4:0} {5:0}", point.name,
					level.Length == 0 ? "-" : level, point.GetComponent<Renderer>().sharedMaterial.name.Replace("Material", ""),
					stars == null ? "" : " rubies to win " + missing, screen.x, screen.y));
			}
		}
	}
}
