using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The developer screens behind the full-version gate, each entered the way the gate's code calls it: the
/// levels menu (lists, filter, open, continue), the editor's rename, copy and load, the edit of the board on the screen,
/// a tutorial made in the editor played back, and the main menu and the shop.
/// </summary>
[Collection("Engine")]
public class JobsToolsTests
{
	static GameHost s_host;

	static void Boot()
	{
		s_host = TestData.BootToMap(TextWriter.Null);
	}

	static string Run(string command)
	{
		return s_host.Execute(command);
	}

	static void Gui(string text)
	{
		Engine.PressGui(text);
		Engine.RunFrames(2);
		Assert.True(Engine.guiPressHit, text);
	}

	static GameController Game
	{
		get { return CommonSpace.instance.gameController; }
	}

	static EditorController Editor
	{
		get { return GameObject.FindWithTag("EditorController").GetComponent<EditorController>(); }
	}

	static string LevelDir
	{
		get { return new BoardDataFile(GameType.Lines, GameKind.Survival).GetBoardDataDir(); }
	}

	/// <summary>A built-in level saved as an editable one under another name.</summary>
	static void SaveAs(string builtIn, string name)
	{
		BoardDataAsset asset = new BoardDataAsset(GameType.Lines, GameKind.Survival);
		Assert.True(asset.LoadBoardData(builtIn));
		BoardDataFile file = new BoardDataFile(GameType.Lines, GameKind.Survival);
		file.boardData = asset.boardData;
		file.boardData.name = name;
		file.Save();
	}

	static void WritePlayList(string text)
	{
		string dir = Path.Combine(Path.GetDirectoryName(LevelDir.TrimEnd('/')), "..", "map");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "playlist.txt"), text);
	}

	static void WaitFor(GameState state)
	{
		for (int i = 0; i < 100 && Game.state != state; i++)
		{
			Run("frames 5");
		}
		Assert.Equal(state, Game.state);
	}

	/// <summary>Opens a level of the levels menu's built-in list and plays until the player may move.</summary>
	static void PlayFromLevelsMenu(int index)
	{
		Run("click LevelsMenu/ListboxMainLevels/" + index);
		Run("frames 30");
		Run("click Game/LevelIntro/ButtonPlay");
		WaitFor(GameState.PLAYER_IDLE);
	}

	[Fact]
	public void LevelsMenu_ListsFiltersAndOpensALevel_AndContinuesIt()
	{
		Boot();
		SaveAs("level02", "mine");
		CommonSpace.instance.editableLevelsChanged = true;
		MenuController.instance.ShowLevelMenu();
		Run("frames 20");
		dfControl menu = MenuController.instance.dfLevelsMenu;
		dfListbox main = menu.Find<dfListbox>("ListboxMainLevels");
		Assert.Equal("Lines Survival", menu.Find<dfLabel>("LabelGameType").Text);
		Assert.Equal(new[] { "level02", "level09" }, main.Items);
		// nothing to continue yet
		Assert.False(menu.Find("ButtonPlay").IsVisible);

		Run("type LevelsMenu/TextboxFilter 09");
		Assert.Equal(new[] { "level09" }, main.Items);
		Run("type LevelsMenu/TextboxFilter zz");
		Assert.Empty(main.Items);
		// Return with no level picked opens nothing
		Run("key Return");
		Assert.False(MenuController.instance.isGameScreen);
		Run("click LevelsMenu/ButtonClearFilter");
		Assert.Equal(2, main.Items.Length);
		Run("check LevelsMenu/CheckboxEditableLevels on");
		Assert.Equal(new[] { "mine" }, menu.Find<dfListbox>("ListboxEditableLevels").Items);
		Run("check LevelsMenu/CheckboxEditableLevels off");

		PlayFromLevelsMenu(1);
		Assert.Equal("LS/level09", Game.boardData.fullName);
		string board = Run("board");
		Run("click Game/PanelBottomBar/PanelButtons/ButtonBack");
		Run("frames 60");
		Assert.Contains("screen: LevelMenu", Run("show"));
		Run("click LevelsMenu/ButtonPlay");
		Run("frames 10");
		Assert.True(MenuController.instance.isGameScreen);
		Assert.Equal(board, Run("board"));

		// another type and kind, picked in the main menu: its levels, the tutorial marked
		MenuController.instance.ShowMainMenu();
		Assert.Equal("", Run("click MainMenu/ButtonSS"));
		Run("click MainMenu/ButtonLevels");
		Run("frames 20");
		Assert.Equal(new[] { "<T> level01", "level08", "level08b" }, main.Items);
	}

	[Fact]
	public void Editor_RenamesCopiesAndLoads_AndAnExistingNameAsksFirst()
	{
		Boot();
		WritePlayList("LS/one\nLS/oneb\n");
		MenuController.instance.ShowEditor(false);
		Engine.RunFrames(2);
		Gui("Create");
		Run("guitext 0 one");
		Gui("Save");
		// a new name on a saved level renames its file and its playlist entry, only that one
		Run("guitext 0 two");
		Gui("Save");
		Assert.False(File.Exists(Path.Combine(LevelDir, "one.txt")));
		Assert.True(File.Exists(Path.Combine(LevelDir, "two.txt")));
		Assert.Equal("LS/two\nLS/oneb\n", File.ReadAllText(Path.Combine(LevelDir, "..", "..", "map", "playlist.txt")));

		Run("guitext 0 three");
		Gui("Save and Copy");
		Assert.True(File.Exists(Path.Combine(LevelDir, "two.txt")) && File.Exists(Path.Combine(LevelDir, "three.txt")));

		Run("guitext 0 two");
		Gui("Save");
		Assert.Contains("label \"File 'LS/two' exists. Replace?\"", Engine.guiItems);
		Gui("Cancel");
		Assert.True(File.Exists(Path.Combine(LevelDir, "three.txt")));

		Gui("Load");
		Match item = Regex.Match(string.Join("\n", Engine.guiItems), "\"(\\d+\\. two)\"");
		Assert.True(item.Success);
		Gui(item.Groups[1].Value);
		Assert.Equal("LS/two", Editor.levelName);
		Assert.Equal(9, Editor.boardData.rows);

		// the type and kind picked in the main menu: new levels are of that pair
		MenuController.instance.ShowMainMenu();
		Assert.Equal("", Run("click MainMenu/ButtonSF"));
		MenuController.instance.ShowEditor(false);
		Engine.RunFrames(2);
		Gui("Create");
		Run("guitext 0 fig");
		Gui("Save");
		Assert.True(File.Exists(Path.Combine(new BoardDataFile(GameType.Shapes, GameKind.Figures).GetBoardDataDir(), "fig.txt")));
	}

	[Fact]
	public void EditCurrentBoard_OpensTheLevelOfTheMapGame()
	{
		Boot();
		SaveAs("level09", "mapped");
		WritePlayList("LS/mapped\n");
		// the editable map, as the map's edit toolbar sets it
		MapController map = GameObject.FindWithTag("MapContainer").GetComponentInChildren<MapController>();
		map.UpdateMode(true);
		Assert.True(map.Play(1));
		Run("frames 30");
		// the Edit button of the win and loss dialogs
		MenuController.instance.ShowEditor(true);
		Run("frames 2");
		Assert.Equal("LS/mapped", Editor.boardData.fullName);
	}

	[Fact]
	public void TutorialMadeInTheEditor_IsPlayedBack()
	{
		Boot();
		MenuController.instance.ShowEditor(false);
		Engine.RunFrames(2);
		Gui("Create");
		Run("guitext 0 lesson");
		Gui("Tutorial");
		Gui("Color 1");
		for (int c = 4; c < 8; c++)
		{
			Run("cell 2 " + c);
		}
		Run("cell 4 3");
		Gui("Actions");
		Gui("Source");
		Run("cell 4 3");
		Gui("Target");
		Run("cell 2 3");
		Run("guitext 0 Make a line");
		Gui("Close tutorial");
		Gui("Save and Play");

		Run("frames 30");
		Run("click Game/LevelIntro/ButtonPlay");
		WaitFor(GameState.TUTOR_PLAYER_SELECT_SOURCE);
		Assert.Contains("LabelText (dfLabel) \"Make a line\"", Run("show"));
		// only the step's source may be picked
		Run("cell 2 4");
		Assert.Equal(GameState.TUTOR_PLAYER_SELECT_SOURCE, Game.state);
		Run("cell 4 3");
		Run("cell 2 3");
		for (int i = 0; i < 100 && Game.isTutorial; i++)
		{
			Run("frames 5");
		}
		Assert.False(Game.isTutorial);
		for (int c = 3; c < 8; c++)
		{
			Assert.Null(Game.boardBalls.GetBallModel(2, c));
		}
		// the level goes on as free play: a move is taken
		WaitFor(GameState.PLAYER_IDLE);
		string board = Run("board");
		Match ball = Regex.Match(board, "^ *(\\d+)  ((?:\\S )*?)[a-z]", RegexOptions.Multiline);
		Match free = Regex.Match(board, "^ *(\\d+)  ((?:\\S )*?)\\.", RegexOptions.Multiline);
		Run("cell " + ball.Groups[1].Value + " " + ball.Groups[2].Value.Length / 2);
		Run("cell " + free.Groups[1].Value + " " + free.Groups[2].Value.Length / 2);
		Run("wait 3");
		Assert.Equal(29, Game.GetScoreValues().playerTotalMoves);
	}

	[Fact]
	public void MainMenuAndShop_LeadWhereTheirButtonsSay()
	{
		Boot();
		// what the gate's code turns on (DFMapEvents.OnCodeChanged), once the game's bar is built
		Settings.isFullVersion = true;
		MenuController.instance.ShowMainMenu();
		Run("click MainMenu/ButtonLevels");
		Assert.Contains("screen: LevelMenu", Run("show"));
		Run("key Escape");
		Assert.Contains("screen: MainMenu", Run("show"));
		Run("key Escape");
		Assert.True(MenuController.instance.isMapScreen);

		MenuController.instance.ShowLevelMenu();
		Run("frames 20");
		PlayFromLevelsMenu(0);
		string board = Run("board");
		Assert.Contains("ButtonHelp (dfButton) \"Restart\"", Run("show"));
		Run("click Game/PanelBottomBar/PanelButtons/ButtonShop");
		Assert.Contains("screen: Shop", Run("show"));
		Run("click Shop/ButtonBack");
		Assert.True(MenuController.instance.isGameScreen);
		Run("click Game/PanelBottomBar/PanelButtons/ButtonShop");
		Run("key Escape");
		Run("frames 10");
		Assert.True(MenuController.instance.isGameScreen);
		Assert.Equal(board, Run("board"));
		Assert.Equal(GameState.PLAYER_IDLE, Game.state);
	}
}
