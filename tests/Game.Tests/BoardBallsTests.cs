/*
 * Tests BoardBalls two ways. The rules run on a bare board that MakeBoard builds and wires by
 * reflection. Boosters, figures and idle animations run in the booted game: BootToMap stores the
 * host in s_host, Play restores a saved board into a menu game, and Move, UseOnBall and UseOnCell
 * drive GameController states and then wait with WaitForIdle. BootToMap must run before any of
 * those helpers, because they all send frames through s_host. Being in the "Engine" xUnit
 * collection, these tests never run in parallel with the other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The board's balls (BoardBalls, Python): paths, chains, the saved board, pieces and boosters.
/// The rules are tried on a bare board (BoardCells and BoardBalls on an object tagged "Board", a GameController that
/// never wakes, linked as GameController.Awake would link them); figures and boosters in the booted game, on a
/// board restored from a saved game.
/// </summary>
[Collection("Engine")]
public class BoardBallsTests
{
	/// <summary>
	/// A 5x5 board with every cell present, three colours and a chain length of 5. The chain test
	/// derives its Shapes board by string Replace, so the substrings "type=Lines" and
	/// "chainLength=5" must stay as written.
	/// </summary>
	const string Lines5 = "type=Lines\nkind=Plates\nrows=5\ncols=5\nrow=11111\nrow=11111\nrow=11111\nrow=11111\nrow=11111\n"
		+ "numColors=3\nnumAddNew=3\nchainLength=5\n";

	/// <summary>
	/// Each piece prefab gets a painted child under its "view" for every one of these names, so
	/// pieces on the bare board carry all these named children.
	/// </summary>
	static readonly string[] PieceChildren = { "monster_colored_body", "cubeman", "Paint", "ball_outer", "ball_inner",
		"BallTest1", "BallTest2", "digger_col_body", "Jellyfish_Colored", "Rolling-Body", "bomber_dress_mesh",
		"bomber_magic_ball", "tail" };

	/// <summary>
	/// Order matters. The level is parsed first, the scene is built, the controller's private links
	/// are set, and only then are Clear, InitNewGame and cells.Create run on the linked objects.
	/// </summary>
	internal static BoardBalls MakeBoard(string level)
	{
		Engine.Reset();
		BoardData boardData = new BoardData("test");
		boardData.FromString(level);

		BoardCells cells = null;
		BoardBalls balls = null;
		GameController gc = null;
		// The three locals are filled inside the lambda and are used only after Build returns.
		Engine.Build(() =>
		{
			new GameObject("Main Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";
			GameObject gcObject = new GameObject("GameController");
			// The object is inactive before the controller is added, so its Awake does not run;
			// the four Link calls below do its wiring instead.
			gcObject.SetActive(false);
			gc = gcObject.AddComponent<GameController>();

			GameObject board = new GameObject("Board");
			board.tag = "Board";
			cells = board.AddComponent<BoardCells>();
			cells.prefabCell = Engine.CreatePrefab("Cell", go => { go.AddComponent<BoxCollider>(); go.AddComponent<CellView>(); })
				.GetComponent<CellView>();
			cells.prefabWall = Engine.CreatePrefab("Wall", null);
			CellObjectSystem cos = board.AddComponent<CellObjectSystem>();
			// One shared empty array for all three, so the cells get no base or decor objects.
			cos.cellBase = cos.cellDecorMain = cos.cellDecorRare = new GameObject[0];
			cells.cellObjectSystem = cos;

			balls = board.AddComponent<BoardBalls>();
			balls.ballPrefab = Engine.CreatePrefab("Ball", go => go.AddComponent<BallView>());
			balls.dwellerStaticPrefab = balls.warriorStaticPrefab = Engine.CreatePrefab("Dweller", Paint);
			// Sized by the count of ArtefactType values, and every slot gets its own prefab built
			// the same way.
			balls.artefactPrefabs = new GameObject[Enum.GetValues(typeof(ArtefactType)).Length];
			for (int i = 0; i < balls.artefactPrefabs.Length; i++)
			{
				balls.artefactPrefabs[i] = Engine.CreatePrefab("Piece", go =>
				{
					go.AddComponent<ArtefactView>();
					GameObject view = new GameObject("view");
					Paint(view);
					view.AddComponent<Animator>();
					view.transform.parent = go.transform;
					foreach (string name in PieceChildren)
					{
						GameObject child = new GameObject(name);
						Paint(child);
						child.transform.parent = view.transform;
					}
				});
			}
		});
		// This runs after Build because these objects exist only once the lambda has run.
		Link(CommonSpace.instance, "m_gameController", gc);
		Link(gc, "m_boardData", boardData);
		Link(gc, "m_boardCells", cells);
		Link(gc, "m_boardBalls", balls);

		// as GameController.CreateGame
		balls.Clear();
		balls.InitNewGame();
		cells.Create();
		return balls;
	}

	static void Paint(GameObject go)
	{
		// Each call makes a new Material, so no two painted objects share one.
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
	}

	static void Link(object target, string field, object value)
	{
		// GetField returns null when no private instance field has this name, and SetValue then
		// throws, so a renamed field fails the test during setup.
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}

	/// <summary>A saved ball: colour ct, and for a piece its type and direction.</summary>
	static IDictionary<string, object> Ball(int row, int col, int ct, ArtefactType? type = null, Direction dir = Direction.Top)
	{
		// Keys: "r" is the row, "c" the column and "ct" the colour. "at" and "dir" are written as
		// enum names, and only for a piece. The tests give colour -1 to Joker and Python pieces.
		IDictionary<string, object> d = new Dictionary<string, object> { { "r", row }, { "c", col }, { "ct", ct } };
		if (type != null)
		{
			d["at"] = type.Value.ToString();
			d["dir"] = dir.ToString();
		}
		return d;
	}

	static IDictionary<string, object> Saved(params IDictionary<string, object>[] balls)
	{
		// The tests add other keys, such as "pythons", to this same dictionary.
		return new Dictionary<string, object> { { "balls", new List<object>(balls) } };
	}

	static int CountBalls(BoardBalls balls)
	{
		int count = 0;
		// Empty slots come back as null and are not counted.
		foreach (BallModel bm in balls.GetBallSlots())
		{
			if (bm != null)
				count++;
		}
		return count;
	}

	[Fact]
	public void Path_GoesRoundAWall_AndIsEmptyWhenWalledIn()
	{
		// a wall between (0,1) and (0,2)
		BoardBalls balls = MakeBoard("type=Lines\nkind=Plates\nrows=3\ncols=3\nrow=111\nrow=111\nrow=111\nwall=0/2/1/0\n");
		balls.FromDict(Saved(Ball(0, 0, 1)));

		IList<GamePos> path = balls.GetGeneralPath(0, 0, 0, 2);
		// Five cells: the start, the end and three cells round the wall, for example
		// (0,0),(0,1),(1,1),(1,2),(0,2).
		Assert.Equal(5, path.Count);
		Assert.Equal(new[] { 0, 0 }, new[] { path[0].row, path[0].col });
		Assert.Equal(new[] { 0, 2 }, new[] { path[4].row, path[4].col });
		for (int i = 1; i < path.Count; i++)
		{
			Assert.Equal(1, Math.Abs(path[i].row - path[i - 1].row) + Math.Abs(path[i].col - path[i - 1].col));
			// On row 0, a column sum of 3 between neighbours means a step between columns 1 and 2,
			// which would cross the wall.
			Assert.False(path[i].row == 0 && path[i - 1].row == 0 && path[i].col + path[i - 1].col == 3);
		}

		// a ball on (1,2) closes the way round: walled in
		balls.FromDict(Saved(Ball(0, 0, 1), Ball(1, 2, 2)));
		Assert.Empty(balls.GetGeneralPath(0, 0, 0, 2));
		// (0,2) now has the wall on one side and a ball on the other; (1,2) holds a ball, so no
		// path leads to it either.
		Assert.Empty(balls.GetGeneralPath(0, 0, 1, 2));
	}

	[Fact]
	public void Chains_LinesCountStraightLines_ShapesCountGroups_AJokerFitsAnyColour()
	{
		BoardBalls balls = MakeBoard(Lines5);
		balls.FromDict(Saved(Ball(0, 0, 0), Ball(0, 1, 0), Ball(0, 2, -1, ArtefactType.Joker), Ball(0, 3, 0), Ball(0, 4, 2)));
		// Colours 0,0,joker,0,2 give only four fitting balls, one short of 5.
		Assert.False(balls.MarkChains());
		balls.FromDict(Saved(Ball(0, 0, 0), Ball(0, 1, 0), Ball(0, 2, -1, ArtefactType.Joker), Ball(0, 3, 0), Ball(0, 4, 0)));
		Assert.True(balls.MarkChains());
		Assert.Equal(5, balls.ShowChains());
		balls.FromDict(Saved(Ball(0, 0, 1), Ball(1, 1, 1), Ball(2, 2, 1), Ball(3, 3, 1), Ball(4, 4, 1), Ball(4, 3, 1)));
		Assert.True(balls.MarkChains());
		// The diagonal (0,0) to (4,4) makes 5. The extra ball on (4,3) only pairs with (4,4), so
		// it adds nothing.
		Assert.Equal(5, balls.ShowChains());

		// a group joined up, down, left or right; a diagonal neighbour does not join it
		balls = MakeBoard(Lines5.Replace("type=Lines", "type=Shapes").Replace("chainLength=5", "chainLength=4"));
		balls.FromDict(Saved(Ball(0, 0, 2), Ball(0, 1, 2), Ball(1, 0, 2), Ball(2, 1, 2)));
		// (2,1) touches (1,0) only diagonally, so the group has 3 balls against a chain length of
		// 4.
		Assert.False(balls.MarkChains());
		balls.FromDict(Saved(Ball(0, 0, 2), Ball(0, 1, 2), Ball(1, 0, 2), Ball(2, 0, 2), Ball(3, 3, 2)));
		Assert.True(balls.MarkChains());
		// (0,0),(0,1),(1,0),(2,0) form a group of 4; the lone (3,3) is not counted.
		Assert.Equal(4, balls.ShowChains());
	}

	[Fact]
	public void SavedBoard_ComesBackEqual()
	{
		BoardBalls balls = MakeBoard(Lines5);
		IDictionary<string, object> saved = Saved(Ball(0, 4, 1), Ball(1, 1, 2, ArtefactType.Lizard, Direction.Left),
			Ball(3, 0, -1, ArtefactType.Python, Direction.Right), Ball(3, 1, -1, ArtefactType.Python, Direction.Right));
		// A Mutable piece with colour 1 and a next colour ("nct") of 0, checked below through
		// nextColorType.
		IDictionary<string, object> mutable = Ball(2, 2, 1, ArtefactType.Mutable);
		mutable["nct"] = 0;
		((List<object>)saved["balls"]).Add(mutable);
		// The python's cells are listed head first: (3,1), then (3,0). The IsHead assertion below
		// relies on this order.
		saved["pythons"] = new List<object> { new Dictionary<string, object> { { "t", "Python" },
			{ "m", new List<object> { new Dictionary<string, object> { { "r", 3 }, { "c", 1 } }, new Dictionary<string, object> { { "r", 3 }, { "c", 0 } } } } } };
		balls.FromDict(saved);
		string text = MiniJSON.Json.Serialize(balls.ToDict());

		balls = MakeBoard(Lines5);
		balls.FromDict((IDictionary<string, object>)MiniJSON.Json.Deserialize(text));
		// Equal JSON text after a round trip through a fresh board means ToDict writes everything
		// in the same order both times.
		Assert.Equal(text, MiniJSON.Json.Serialize(balls.ToDict()));
		// Five balls: (0,4), (1,1), the two python pieces and the Mutable.
		Assert.Equal(5, CountBalls(balls));
		Assert.True(balls.pythons.IsHead((ArtefactModel)balls.GetBallModel(3, 1)));
		Assert.Equal(0, ((ArtefactModel)balls.GetBallModel(2, 2)).nextColorType);
		Assert.Equal(Direction.Left, ((ArtefactModel)balls.GetBallModel(1, 1)).dir);
	}

	[Fact]
	public void Python_StepsAhead_AndGrowsWhenItEatsABall()
	{
		BoardBalls balls = MakeBoard("type=Lines\nkind=Plates\nrows=1\ncols=5\nrow=11111\n");
		IDictionary<string, object> saved = Saved(Ball(0, 0, -1, ArtefactType.Python, Direction.Right),
			Ball(0, 1, -1, ArtefactType.Python, Direction.Right), Ball(0, 2, 1));
		saved["pythons"] = new List<object> { new Dictionary<string, object> { { "t", "Python" },
			{ "m", new List<object> { new Dictionary<string, object> { { "r", 0 }, { "c", 1 } }, new Dictionary<string, object> { { "r", 0 }, { "c", 0 } } } } } };
		balls.FromDict(saved);
		BallModel food = balls.GetBallModel(0, 2);
		BoardData boardData = CommonSpace.instance.gameController.boardData;

		// The head on (0,1) faces Right onto the colour-1 ball on (0,2). It eats that ball and
		// moves onto it while the tail stays, so the python grows from two pieces to three.
		balls.pythons.StepUpdate(boardData, balls, false);
		Assert.True(food.deleted);
		Assert.True(balls.pythons.IsHead((ArtefactModel)balls.GetBallModel(0, 2)));
		Assert.Equal("XXX..", Row0(balls));

		// no food ahead: the body follows the head
		balls.pythons.StepUpdate(boardData, balls, false);
		Assert.Equal(".XXX.", Row0(balls));
		Assert.True(balls.pythons.IsHead((ArtefactModel)balls.GetBallModel(0, 3)));

		// after a chain it stays
		balls.pythons.StepUpdate(boardData, balls, true);
		Assert.Equal(".XXX.", Row0(balls));
	}

	/// <summary>Row 0: 'X' a python piece, 'o' another ball, '.' empty.</summary>
	static string Row0(BoardBalls balls)
	{
		string s = "";
		for (int col = 0; col < 5; col++)
		{
			ArtefactModel am = balls.GetBallModel(0, col) as ArtefactModel;
			s += am != null && am.isPython ? "X" : balls.GetBallModel(0, col) != null ? "o" : ".";
		}
		return s;
	}

	// ---- the booted game ----

	static GameHost s_host;

	static void BootToMap()
	{
		// Output of the booted game is discarded.
		s_host = TestData.BootToMap(TextWriter.Null);
		Assert.True(MenuController.instance.isMapScreen);
	}

	static void WaitForIdle()
	{
		GameController gc = CommonSpace.instance.gameController;
		// At most 100 rounds of five frames (500 frames); when the game is already idle, no frames
		// run.
		for (int i = 0; i < 100 && gc.state != GameState.PLAYER_IDLE; i++)
		{
			s_host.Execute("frames 5");
		}
		Assert.Equal(GameState.PLAYER_IDLE, gc.state);
	}

	/// <summary>Starts a menu game on the level with the board restored from a saved game, 20 moves.</summary>
	static BoardBalls Play(string level, IDictionary<string, object> balls, string figureKey = null)
	{
		// The board is restored from "balls" inside the persistent data, so it replaces the board
		// a new game would generate.
		BoardData boardData = new BoardData("ballstest");
		boardData.FromString(level);
		GameData gameData = Settings.instance.GetGameData(false);
		gameData.StartBoard(new BoardDataFile(boardData.type, boardData.kind), boardData, null);
		gameData.persistentData = new PersistentData(new Dictionary<string, object> {
			{ "p", 20 }, { "pa", 20 }, { "cs", 0 }, { "s", new List<object> { 0, 0, 0, 0, 0, 0, 0, 0 } }, { "balls", balls } });
		if (figureKey != null)
		{
			gameData.persistentData.dict["fm"] = figureKey;
		}
		MenuController.instance.ShowGame(true, false);
		s_host.Execute("frames 2");
		WaitForIdle();
		// The returned BoardBalls belongs to the booted game's controller, not to a board from
		// MakeBoard.
		return CommonSpace.instance.gameController.boardBalls;
	}

	static void Move(BoardBalls balls, int row, int col, int row1, int col1)
	{
		// CanMoveToCell is asked after TrySelect has picked the ball. Setting targetCell and
		// PLAYER_STEP by hand lets the game run the move as a player's turn.
		balls.TrySelect(balls.GetBallModel(row, col).view);
		CellModel target = balls.boardCells.GetCellModel(row1, col1);
		Assert.True(balls.CanMoveToCell(target));
		balls.targetCell = target;
		CommonSpace.instance.gameController.state = GameState.PLAYER_STEP;
		WaitForIdle();
	}

	/// <summary>
	/// Has no type line, so callers prepend one. The figures test replaces "kind=Survival" and
	/// "figures=0", so both substrings must stay.
	/// </summary>
	const string Survival = "kind=Survival\nrows=5\ncols=5\ngeneralView=0\nnoAutoCollect=1\n"
		+ "row=11111\nrow=11111\nrow=11111\nrow=11111\nrow=11111\nnumColors=3\nnumAddNew=3\nplayerMoves=20\n"
		+ "playerCommonTarget=0\nplayerTargets=10/10/10/0/0/0/0/0\nplates=0\nfigures=0\ndifficulty=0\nruby=0.5/0.75/0.95/1\nrubyFull=1.1\n";

	[Fact]
	public void Figures_AChainInTheFigureShownIsPicked()
	{
		BootToMap();
		string figures = Survival.Replace("kind=Survival", "kind=Figures").Replace("figures=0", "figures=2");
		BoardBalls balls = Play("type=Shapes\n" + figures + "chainLength=3\n",
			Saved(Ball(0, 0, 0), Ball(0, 1, 0), Ball(2, 2, 0), Ball(4, 4, 1)), FType.I3.ToString());
		// After the move, (0,0), (0,1) and (0,2) hold three colour-0 balls in a row, one chain of
		// length 3.
		Move(balls, 2, 2, 0, 2);
		Assert.Equal(1, CommonSpace.instance.gameController.pickedFigures);
		Assert.Null(balls.GetBallModel(0, 1));
	}

	const string Terminator = "type=Lines\nkind=Terminator\nrows=5\ncols=5\ngeneralView=0\nnoAutoCollect=1\n"
		+ "row=11111\nrow=11111\nrow=11111\nrow=11111\nrow=11111\nnumColors=3\nnumAddNew=3\nchainLength=5\nplayerMoves=20\n"
		+ "playerCommonTarget=0\nplayerTargets=0/0/0/0/0/0/0/0\nplates=0\nfigures=0\ndifficulty=0\nruby=0.5/0.75/0.95/1\n"
		+ "rubyFull=1.1\nmonster=monster1/1/1\n";

	/// <summary>Gives one booster, selects it (for Brush the colour sub-booster given) and returns the count.</summary>
	static int Give(InventoryType type, InventoryType select)
	{
		// The count is read after adding, so callers expect count - 1 after one use.
		Inventory.instance.AddAndSave(type, 1, true);
		Inventory.instance.Select(select);
		return Inventory.instance.CountOf(type);
	}

	static void UseOnBall(BoardBalls balls, InventoryType type, int row, int col)
	{
		UseOnBall(balls, type, type, row, col);
	}

	static void UseOnBall(BoardBalls balls, InventoryType type, InventoryType select, int row, int col)
	{
		int count = Give(type, select);
		balls.TrySelect(balls.GetBallModel(row, col).view);
		// With a booster selected, selecting a ball switches the controller to
		// INVENTORY_START_MOVE at once.
		Assert.Equal(GameState.INVENTORY_START_MOVE, CommonSpace.instance.gameController.state);
		WaitForIdle();
		Assert.Equal(count - 1, Inventory.instance.CountOf(type));
	}

	static void UseOnCell(BoardBalls balls, InventoryType type, int row, int col)
	{
		int count = Give(type, type);
		// A cell has no ball view to select, so the target is set and the state is pushed by hand.
		balls.SetInventoryTarget(row, col);
		CommonSpace.instance.gameController.state = GameState.INVENTORY_START_MOVE;
		WaitForIdle();
		Assert.Equal(count - 1, Inventory.instance.CountOf(type));
	}

	[Fact]
	public void BallBoosters_Hammer_Lightning_Brush_SuperBrush_Invisibility()
	{
		BootToMap();
		BoardBalls balls = Play(Terminator, Saved(Ball(4, 0, -1, ArtefactType.Monster2), Ball(2, 0, 2), Ball(2, 2, 2),
			Ball(2, 4, -1, ArtefactType.Stone), Ball(0, 0, 0), Ball(0, 1, 1), Ball(0, 3, 1)));
		int monsters = balls.GetTotalMonstersToCatch();

		// Hammer: a monster 2 turns into a monster 1, which the next hammer removes
		UseOnBall(balls, InventoryType.Hammer, 4, 0);
		Assert.Equal(ArtefactType.Monster1, ((ArtefactModel)balls.GetBallModel(4, 0)).type);
		// The first hit only changes the monster's type, so the count of monsters to catch stays
		// the same; the second hit removes it.
		Assert.Equal(monsters, balls.GetTotalMonstersToCatch());
		UseOnBall(balls, InventoryType.Hammer, 4, 0);
		Assert.Null(balls.GetBallModel(4, 0));
		Assert.Equal(monsters - 1, balls.GetTotalMonstersToCatch());

		// Lightning: every ball of the target's colour
		UseOnBall(balls, InventoryType.Lightning, 2, 0);
		Assert.Null(balls.GetBallModel(2, 0));
		Assert.Null(balls.GetBallModel(2, 2));
		// (2,0) and (2,2) share colour 2; (0,1) has colour 1 and stays.
		Assert.NotNull(balls.GetBallModel(0, 1));

		// Brush: the colour chosen in its sub-panel
		UseOnBall(balls, InventoryType.Brush, InventoryType.Brush2, 0, 3);
		Assert.Equal(Inventory.instance.Get(InventoryType.Brush).colorType, balls.GetBallModel(0, 3).colorType);

		// SuperBrush: the balls around take the target's colour
		UseOnBall(balls, InventoryType.SuperBrush, 0, 0);
		// (0,1) had colour 1 and takes the target's colour 0.
		Assert.Equal(0, balls.GetBallModel(0, 1).colorType);

		// Invisibility: the stone lets a path through for the next move
		UseOnBall(balls, InventoryType.Invisibility, 2, 4);
		Assert.True(balls.GetBallModel(2, 4).invisible);
	}

	/// <summary>The balls that hold an idle or select animation.</summary>
	static List<BallModel> Animated(BoardBalls balls)
	{
		List<BallModel> animated = new List<BallModel>();
		foreach (BallModel bm in balls.GetBallSlots())
		{
			// A ball counts once an Animation exists anywhere under its view.
			if (bm != null && bm.view.GetComponentInChildren<Animation>() != null)
				animated.Add(bm);
		}
		return animated;
	}

	[Fact]
	public void IdleAnimations_AreCappedAtFive_AndAHammeredOneGivesItsPlaceUp()
	{
		BootToMap();
		BoardBalls balls = Play(Terminator, Saved(Ball(0, 0, 0), Ball(0, 2, 1), Ball(0, 4, 2), Ball(2, 0, 0), Ball(2, 2, 1), Ball(4, 4, 2)));
		s_host.Execute("wait 42");
		// Six balls lie on the board, yet only five hold an animation.
		Assert.Equal(5, Animated(balls).Count);
		UseOnBall(balls, InventoryType.Hammer, Animated(balls)[0].row, Animated(balls)[0].col);
		// Six balls minus the hammered one leaves five, and after the next wait all five hold an
		// animation again.
		Assert.Equal(5, CountBalls(balls));
		s_host.Execute("wait 42");
		Assert.Equal(5, Animated(balls).Count);
	}

	[Fact]
	public void CellBoosters_Flag_Reducer()
	{
		BootToMap();
		// Four colour-1 balls on row 4, one short of this level's chain length of 5.
		BoardBalls balls = Play(Terminator, Saved(Ball(4, 0, 1), Ball(4, 1, 1), Ball(4, 2, 1), Ball(4, 3, 1)));

		// Flag: the cell takes no new ball
		UseOnCell(balls, InventoryType.Flag, 2, 4);
		Assert.True(balls.boardCells.GetCellModel(2, 4).flag);

		// Reducer: a line one ball short of the chain length is taken
		Assert.True(balls.CanUseReducer());
		UseOnCell(balls, InventoryType.Reducer, 3, 3);
		for (int col = 0; col < 4; col++)
			Assert.Null(balls.GetBallModel(4, col));
		Assert.False(balls.CanUseReducer());
	}

	[Fact]
	public void MoveBoosters_Teleport_Swap_Repeater_CostNoOpponentTurn()
	{
		BootToMap();
		// (0,4) is closed in by the balls on (0,3) and (1,4)
		BoardBalls balls = Play(Terminator, Saved(Ball(2, 0, 0), Ball(0, 3, 1), Ball(1, 4, 2)));

		int count = Give(InventoryType.Teleport, InventoryType.Teleport);
		balls.TrySelect(balls.GetBallModel(2, 0).view);
		// No general path leads to (0,4), yet Move succeeds while Teleport is selected.
		Assert.Empty(balls.GetGeneralPath(2, 0, 0, 4));
		Move(balls, 2, 0, 0, 4);
		Assert.Equal(0, balls.GetBallModel(0, 4).colorType);
		Assert.Null(balls.GetBallModel(2, 0));
		Assert.Equal(count - 1, Inventory.instance.CountOf(InventoryType.Teleport));
		// Three balls before and after the move: the opponent adds none.
		Assert.Equal(3, CountBalls(balls));

		count = Give(InventoryType.Swap, InventoryType.Swap);
		Move(balls, 0, 3, 1, 4);
		// The balls on (0,3) and (1,4) swap colours, 1 and 2.
		Assert.Equal(2, balls.GetBallModel(0, 3).colorType);
		Assert.Equal(1, balls.GetBallModel(1, 4).colorType);
		Assert.Equal(count - 1, Inventory.instance.CountOf(InventoryType.Swap));
		Assert.Equal(3, CountBalls(balls));

		// Repeater: a move with no chain, and the opponent adds nothing
		count = Give(InventoryType.Repeater, InventoryType.Repeater);
		// The ball now on (1,4), colour 1, moves to an empty cell and makes no chain.
		Move(balls, 1, 4, 3, 2);
		Assert.Equal(3, CountBalls(balls));
		Assert.Equal(count - 1, Inventory.instance.CountOf(InventoryType.Repeater));
	}
}
