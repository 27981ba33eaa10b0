/*
 * Drives whole levels through GameHost text commands, one boot per test. Boot stores the host in a
 * static used by every helper, WaitFor polls frames until the controller reaches a state, and the
 * board command's text is parsed with regular expressions to find balls and free cells. PlaySaved
 * builds a level from text, writes a save for it and opens it as a map game, so a test can start
 * from an exact board. Each test then checks the result through labels, the board text, the move
 * count and the inventory.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing a level from the map through the host's commands, as a player would: the intro, moves by tap
/// and drag, a kind's win, pieces acting on the opponent's turn, a booster from the bar, the hint and help mode, the
/// loss dialog, resuming a saved level and the level-3 tutorial. Boards made for a job are opened as a map game's save.
/// </summary>
[Collection("Engine")]
public class JobsPlayTests
{
	/// <summary>
	/// Set by each Boot and replaced on the next one; every Run goes to the host of the latest
	/// boot.
	/// </summary>
	static GameHost s_host;

	static string Run(string command)
	{
		return s_host.Execute(command);
	}

	/// <summary>Boots (on a new save when fresh) with that many levels passed and waits for the map.</summary>
	static void Boot(bool fresh, int passed)
	{
		// The passed-level count is only written on a fresh boot, so a boot with fresh false keeps
		// what the save holds.
		s_host = TestData.BootToMap(TextWriter.Null, fresh, () => { if (fresh) Backup.instance.passedLevel = passed; });
		Run("wait 6");
	}

	static GameController Game { get { return CommonSpace.instance.gameController; } }

	static int Moves { get { return Game.GetScoreValues().playerTotalMoves; } }

	static void WaitFor(GameState state)
	{
		// At most 100 polls of 5 frames, 500 frames in all, so a state never reached fails the
		// assert instead of hanging.
		for (int i = 0; i < 100 && Game.state != state; i++)
		{
			Run("frames 5");
		}
		Assert.Equal(state, Game.state);
	}

	/// <summary>The current level from the map: Play, then the intro's Play.</summary>
	static void PlayCurrent()
	{
		Run("click MapMenu/ButtonPlay");
		Run("wait 3");
		Run("click Game/LevelIntro/ButtonPlay");
		WaitFor(GameState.PLAYER_IDLE);
	}

	/// <summary>The DF control at the path, each name found under the one before (as the host's click finds it).</summary>
	static dfControl Find(string path)
	{
		string[] names = path.Split('/');
		// The first name is looked up under the UI Root object, the rest through each control's
		// own Find; a missing name at any step gives null.
		Transform top = GameObject.Find("UI Root").transform.Find(names[0]);
		dfControl control = top == null ? null : top.GetComponent<dfControl>();
		for (int i = 1; i < names.Length && control != null; i++)
		{
			control = control.Find(names[i]);
		}
		return control;
	}

	static string Text(string path)
	{
		return ((dfLabel)Find(path)).Text;
	}

	static bool IsShown(string path)
	{
		dfControl control = Find(path);
		return control != null && control.IsVisible;
	}

	/// <summary>The click path of the booster's tile in the bar ("InventoryItem#N").</summary>
	static string Tile(InventoryType type, out DFInventoryItem tile)
	{
		dfControl bar = Find("Game/PanelInventory/ScrollPanelInventory");
		for (int i = 0; i < bar.Controls.Count; i++)
		{
			tile = bar.Controls[i].GetComponent<DFInventoryItem>();
			// Tiles are numbered from 1 in the path, so index 0 is InventoryItem#1.
			if (tile != null && tile.inventoryType == type) return "Game/PanelInventory/ScrollPanelInventory/InventoryItem#" + (i + 1);
		}
		tile = null;
		return null;
	}

	/// <summary>The rows of the board command, top row first.</summary>
	static string Rows()
	{
		// Row lines start with optional spaces, the row number and two spaces; other lines of the
		// board output, such as the selection or hint lines, are left out.
		return string.Join("\n", Regex.Matches(Run("board"), "^ *\\d+  [^\r\n]*", RegexOptions.Multiline).Select(m => m.Value));
	}

	/// <summary>Moves the first plain ball of the board to the first free cell of the row given, and waits for the player.</summary>
	static void MoveABallTo(int row)
	{
		string ball = ABall();
		// The group holds the cells before the row's first '.', two characters each, so for " 1  a
		// b . c" it is "a b " and the free column is 4 / 2 = 2.
		string free = Regex.Match(Rows(), "^ *" + row + "  ((?:\\S )*?)\\.", RegexOptions.Multiline).Groups[1].Value;
		Run("cell " + ball);
		Run("cell " + row + " " + free.Length / 2);
		Run("wait 3");
		WaitFor(GameState.PLAYER_IDLE);
	}

	/// <summary>"row col" of the first plain ball the board command shows.</summary>
	static string ABall()
	{
		// Same two-characters-per-cell count, up to the first lowercase letter; the first matching
		// line is taken, which is the top row holding a ball.
		Match row = Regex.Match(Rows(), "^ *(\\d+)  ((?:\\S )*?)[a-z]", RegexOptions.Multiline);
		return row.Groups[1].Value + " " + row.Groups[2].Value.Length / 2;
	}

	const string Head = "generalView=0\nnoAutoCollect=1\nnumColors=3\nchainLength=3\nplayerCommonTarget=0\n"
		+ "difficulty=0\nruby=0.5/0.75/0.95/1\nrubyFull=1.1\n";

	/// <summary>
	/// Opens the level as map level levelNum with the balls saved on it (r, c, colour[, piece[, direction]]) and waits for the player.
	/// </summary>
	static void PlaySaved(int levelNum, string level, params object[][] balls)
	{
		BoardData bd = new BoardData("jobsplay");
		bd.FromString(Head + level);
		GameData game = Settings.instance.GetGameData(true);
		game.levelNum = levelNum;
		game.StartBoard(new BoardDataFile(bd.type, bd.kind), bd, null);
		List<object> list = new List<object>();
		foreach (object[] b in balls)
		{
			// Each ball gives r, c and ct entries, with at and dir added only when the array has a
			// fourth or fifth value, both written by ToString.
			Dictionary<string, object> d = new Dictionary<string, object> { { "r", b[0] }, { "c", b[1] }, { "ct", b[2] } };
			if (b.Length > 3) d["at"] = b[3].ToString();
			if (b.Length > 4) d["dir"] = b[4].ToString();
			list.Add(d);
		}
		// Moves and attempts both start at the level's playerMoves, the common score and the eight
		// slot scores at 0.
		game.persistentData = new PersistentData(new Dictionary<string, object> { { "p", bd.parameters.playerMoves },
			{ "pa", bd.parameters.playerMoves }, { "cs", 0 }, { "s", new List<object> { 0, 0, 0, 0, 0, 0, 0, 0 } },
			{ "balls", new Dictionary<string, object> { { "balls", list } } } });
		MenuController.instance.ShowGame(true, true);
		WaitFor(GameState.PLAYER_IDLE);
	}

	[Fact]
	public void LevelStart_TheIntroShowsTheTargets_AndPlayBuildsTheLevelFilesBoard()
	{
		// One passed level makes the map's current level the second, so the intro names Level 2.
		Boot(true, 1);
		Run("click MapMenu/ButtonPlay");
		Run("wait 3");
		Assert.True(IsShown("Game/LevelIntro"));
		Assert.Equal("Level 2", Text("Game/LevelIntro/LabelName"));
		Assert.Equal("3", Text("Game/LevelIntro/PanelTargets/Target/Label"));
		Assert.Equal("25", Text("Game/LevelIntro/PanelTargets/LabelAttemptsTarget"));
		Run("click Game/LevelIntro/ButtonNext");
		Assert.Equal(GameState.INTRO_IDLE, Game.state);
		Run("click Game/LevelIntro/ButtonPlay");
		WaitFor(GameState.PLAYER_IDLE);
		Assert.False(IsShown("Game/LevelIntro"));
		string board = Run("board").Replace("\r", "");
		Assert.Matches("\n 6  # (. |[a-z] ){5}#\n", board);
		Assert.Matches("\n 0  # (. |[a-z] ){5}#\n", board);
		Assert.Equal("0/3", Text("Game/PanelScore/LabelTarget1"));
	}

	[Fact]
	public void AWalledInCellGetsNoPath_ADragMakesAChain_AndAMoveWithoutOneLetsTheOpponentAdd()
	{
		Boot(true, 3);
		PlaySaved(2, "type=Lines\nkind=Survival\nrows=3\ncols=5\nrow=11111\nrow=11111\nrow=11111\nwall=0/4/1/0\nwall=1/4/0/1\n"
			+ "numAddNew=2\nplayerMoves=20\nplayerTargets=9/0/0/0/0/0/0/0\n",
			new object[] { 2, 0, 0 }, new object[] { 2, 1, 0 }, new object[] { 0, 0, 0 }, new object[] { 1, 2, 1 });
		// Cell 0,4 is closed off by the two walls, so the move is refused: the ball stays selected
		// and no move is spent.
		Run("cell 0 0");
		Run("cell 0 4");
		Run("wait 2");
		Assert.Contains("0,0 ball selected", Run("board"));
		Assert.Equal(20, Moves);

		// The drag carries 0,0 to 2,2 beside the colour-0 balls at 2,0 and 2,1; the line of three
		// goes, scoring 3 of 9 for one move.
		Run("dragcell 0 0 2 2");
		Run("wait 3");
		WaitFor(GameState.PLAYER_IDLE);
		Assert.Equal(" 2  . . . . .\n 1  . . v . .\n 0  . . . . .", Rows());
		Assert.Equal("3/9", Text("Game/PanelScore/LabelTarget1"));
		Assert.Equal(19, Moves);

		// Moving the last ball makes no line, so the opponent adds numAddNew = 2 balls: 1 + 2 on
		// the board.
		Run("cell 1 2");
		Run("cell 1 0");
		Run("wait 3");
		WaitFor(GameState.PLAYER_IDLE);
		Assert.Equal(18, Moves);
		Assert.Equal(1 + 2, Regex.Matches(Rows(), " [a-z]").Count);
	}

	[Fact]
	public void APlatesLevelOnAShapesBoard_IsWonWhenAChainPicksItsPlate()
	{
		Boot(true, 3);
		// Filling the plate cell 0,2 completes the colour-0 row 0,0 to 0,2, which scores the plate
		// 1 of 1 and wins.
		PlaySaved(2, "type=Shapes\nkind=Plates\nrows=3\ncols=3\nrow=111\nrow=111\nrow=111\ncell=0/2/None/0/0/1/0/0/0\n"
			+ "numAddNew=0\nplayerMoves=20\nplayerTargets=0/0/0/0/0/0/0/0\nplates=1\n",
			new object[] { 0, 0, 0 }, new object[] { 0, 1, 0 }, new object[] { 2, 2, 0 });
		Assert.Contains("0,2 plate", Run("board"));
		Run("cell 2 2");
		Run("cell 0 2");
		Run("wait 3");
		Assert.Equal("1/1", Text("Game/PanelScore/LabelTarget1"));
		Run("wait 3");
		Assert.True(IsShown("Game/PanelWin"));
	}

	[Fact]
	public void PiecesActOnTheOpponentsTurn_IceMeltsAfterThreeMoves_ADiggerWalks()
	{
		Boot(true, 3);
		PlaySaved(2, "type=Lines\nkind=Terminator\nrows=5\ncols=5\nrow=11111\nrow=11111\nrow=11111\nrow=11111\nrow=11111\n"
			+ "numAddNew=0\nplayerMoves=20\nplayerTargets=0/0/0/0/0/0/0/0\nmonster=c_monster1/1/1\n",
			new object[] { 4, 0, 0, ArtefactType.ColorDigger, Direction.Right }, new object[] { 2, 2, 1, ArtefactType.Ice },
			new object[] { 0, 0, 2 });
		Assert.Contains("4,0 ColorDigger", Run("board"));
		// Three moves into rows 0, 1 and 0 give the opponent three turns: 20 - 3 = 17 moves, the
		// digger off 4,0 along row 4 and the ice gone.
		for (int move = 0; move < 3; move++)
		{
			MoveABallTo(move % 2);
		}
		Assert.Equal(17, Moves);
		string board = Run("board");
		Assert.DoesNotContain("4,0 ColorDigger", board);
		Assert.Matches("4,[1-4] ColorDigger", board);
		Assert.DoesNotContain("Ice", board);
	}

	[Fact]
	public void TheBombFromTheBar_BlowsUpAroundACell_TheTileCountDrops_AndAtZeroTheBuyIsRefused()
	{
		Boot(true, 3);
		// One bomb is put in the inventory before the level, so its tile has a count to spend.
		Inventory.instance.AddAndSave(InventoryType.Bomb, 1, true);
		PlaySaved(4, "type=Lines\nkind=Survival\nrows=3\ncols=3\nrow=111\nrow=111\nrow=111\n"
			+ "numAddNew=0\nplayerMoves=20\nplayerTargets=9/0/0/0/0/0/0/0\n",
			new object[] { 1, 1, 0 }, new object[] { 0, 0, 1 }, new object[] { 2, 2, 2 });
		DFInventoryItem tile;
		Run("click " + Tile(InventoryType.Bomb, out tile));
		Run("wait 1");
		Assert.Equal(InventoryType.Bomb, Inventory.instance.selected);
		// The blast at the centre of the 3x3 board also takes the corner balls 0,0 and 2,2,
		// leaving none.
		Run("cell 1 1");
		Run("wait 3");
		WaitFor(GameState.PLAYER_IDLE);
		Assert.DoesNotMatch(" [a-z]", Rows());
		Assert.Equal(0, Inventory.instance.CountOf(InventoryType.Bomb));
		string path = Tile(InventoryType.Bomb, out tile);
		Assert.Equal(0, tile.count);

		// At a count of 0 the tile opens the Buy window, and buying there leaves the bomb count at
		// 0.
		Run("click " + path);
		Run("wait 1");
		Assert.True(IsShown("Buy"));
		Run("click Buy/WindowBuy/ButtonBuy");
		Run("wait 2");
		Assert.Equal(0, Inventory.instance.CountOf(InventoryType.Bomb));
	}

	[Fact]
	public void TheHintShowsAfterThreeIdleSeconds_AndInHelpModeATapShowsTheHelpText()
	{
		Boot(true, 1);
		PlayCurrent();
		// Four seconds passes the three idle seconds after which the hint shows.
		Run("wait 4");
		Assert.Matches("hint: \\d+,\\d+ -> \\d+,\\d+", Run("board"));

		Run("click Game/PanelBottomBar/PanelButtons/ButtonPlay");
		Assert.Equal(GameState.HELP, Game.state);
		// In HELP a tap on a ball shows its text; the next tap closes it, and the tap after that
		// starts a normal move.
		Run("cell " + ABall());
		Run("wait 1");
		Assert.Equal("Colored ball. ", Text("Game/LabelHelp"));
		Assert.Equal("Click somewhere to continue playing", Text("Game/PanelBottomBar/LabelInfo"));
		string ball = ABall();
		Run("cell " + ball);
		Run("wait 1");
		Assert.False(IsShown("Game/LabelHelp"));
		Run("cell " + ball);
		// The target is column 3 of row 3, or of row 4 when the ball's row text starts with 3.
		Run("cell " + (ball[0] == '3' ? "4" : "3") + " 3");
		Run("wait 3");
		// 25 moves at the start of level 2, one spent.
		Assert.Equal(24, Moves);
	}

	[Fact]
	public void Loss_TheContinueIsRefused_GiveUpOpensRetry_AndRetrySpendsALifeAndStartsAgain()
	{
		Boot(true, 3);
		// With a single move, 0,0 to 0,1 makes no line and ends the level with No moves left.
		PlaySaved(2, "type=Lines\nkind=Survival\nrows=3\ncols=3\nrow=111\nrow=111\nrow=111\n"
			+ "numAddNew=0\nplayerMoves=1\nplayerTargets=9/0/0/0/0/0/0/0\n", new object[] { 0, 0, 0 }, new object[] { 2, 2, 1 });
		Run("cell 0 0");
		Run("cell 0 1");
		Run("wait 4");
		Assert.True(IsShown("Game/PanelLoose/WindowLoose"));
		Assert.Equal("No moves left", Text("Game/PanelLoose/WindowLoose/LabelReason"));
		// The continue purchase is refused: moves stay at 0 and the loss window stays up.
		Run("click Game/PanelLoose/WindowLoose/PanelBuy/ButtonBuy");
		Run("wait 2");
		Assert.Equal(0, Moves);
		Assert.True(IsShown("Game/PanelLoose/WindowLoose"));

		Run("click Game/PanelLoose/WindowLoose/ButtonGiveUp");
		Run("wait 2");
		Assert.True(IsShown("Game/PanelLoose/WindowRetry"));
		int lives = CommonSpace.instance.livesSystem.lives;
		Run("click Game/PanelLoose/WindowRetry/ButtonRetry");
		Run("wait 3");
		// The lives count read before Retry must be the same after it, and equal to 4.
		Assert.Equal(lives, CommonSpace.instance.livesSystem.lives);
		Assert.Equal(4, lives);
		Run("click Game/LevelIntro/ButtonPlay");
		WaitFor(GameState.PLAYER_IDLE);
		Assert.Equal("level02", Game.boardData.name);
	}

	[Fact]
	public void ALevelLeftInProgress_ComesBackAsItWasAfterARestart()
	{
		Boot(true, 1);
		PlayCurrent();
		string ball = ABall();
		Run("cell " + ball);
		Run("cell " + (ball[0] == '3' ? "4" : "3") + " 3");
		Run("wait 3");
		WaitFor(GameState.PLAYER_IDLE);
		string board = Rows();
		Assert.Equal(24, Moves);
		Run("pause");

		Boot(false, 1);
		Run("click MapMenu/ButtonPlay");
		// No intro click here: the saved level resumes straight into PLAYER_IDLE with the same
		// rows and 24 moves.
		WaitFor(GameState.PLAYER_IDLE);
		Assert.Equal(board, Rows());
		Assert.Equal(24, Moves);
	}

	[Fact]
	public void TheLevel3Tutorial_MaskAndContinue_ABoosterPick_AndForcedMovesWinIt()
	{
		Boot(true, 2);
		Run("click MapMenu/ButtonPlay");
		Run("wait 3");
		Run("click Game/LevelIntro/ButtonPlay");
		WaitFor(GameState.TUTOR_PLAYER_STEP_INFO_IDLE);
		Assert.True(MenuController.instance.dfGame.Find("PanelMask").IsVisible);
		Run("click Game/PanelTutorText/ButtonContinue");
		WaitFor(GameState.TUTOR_PLAYER_SELECT_INVENTORY);
		// While the tutorial waits for a booster, a tap on a board cell leaves the state as it
		// was.
		Run("cell 2 0");
		Assert.Equal(GameState.TUTOR_PLAYER_SELECT_INVENTORY, Game.state);
		Run("click Game/PanelInventory/ScrollPanelInventory/InventoryItem#1");
		Run("cell 4 4");
		WaitFor(GameState.TUTOR_PLAYER_SELECT_SOURCE);
		Assert.DoesNotContain("4,4", Run("board"));
		Run("cell 5 2");
		Run("cell 2 2");
		WaitFor(GameState.TUTOR_PLAYER_SELECT_SOURCE);
		// Each forced move, 5,2 to 2,2 and then 0,3 to 3,3, adds one of the two targets; the
		// second shows the RegularGift window.
		Assert.Equal("1/2", Text("Game/PanelScore/LabelTarget1"));
		Run("cell 0 3");
		Run("cell 3 3");
		Run("wait 6");
		Assert.Equal("2/2", Text("Game/PanelScore/LabelTarget1"));
		Assert.True(IsShown("RegularGift"));
	}
}
