using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// GameScene as the host builds it, driven through the host's commands: the boot to the map with the current level in
/// front, a tap on that checkpoint, and the board commands (cell, board) on a game.
/// </summary>
[Collection("Engine")]
public class SceneTests
{
	static GameHost s_host;

	/// <summary>Boots with that many levels passed and waits for the map to settle on the current level.</summary>
	static void BootToMap(int passed)
	{
		s_host = TestData.BootToMap(TextWriter.Null, true, () => Backup.instance.passedLevel = passed);
		if (CommonSpace.instance.livesSystem.lives == 0)
		{
			CommonSpace.instance.livesSystem.AddBoughtLife(1);
		}
		s_host.Execute("wait 12");
	}

	[Fact]
	public void Boot_ShowsTheMap_WithTheCurrentLevelInFront()
	{
		BootToMap(3);
		string show = s_host.Execute("show");
		Assert.Contains("screen: Map", show);
		Assert.Contains("MapMenu (dfPanel)", show);
		Match front = Regex.Match(show, "point_4 level 4 current .* at (\\d+) (\\d+)");
		Assert.True(front.Success, show);
		Assert.InRange(int.Parse(front.Groups[2].Value), 0, Screen.height);
		Assert.Contains("point_5 level 5 locked", show);
	}

	[Fact]
	public void TapOnTheCurrentCheckpoint_OpensItsLevel()
	{
		BootToMap(3);
		Match front = Regex.Match(s_host.Execute("show"), "point_4 level 4 current .* at (\\d+) (\\d+)");
		s_host.Execute("tap " + front.Groups[1].Value + " " + front.Groups[2].Value);
		s_host.Execute("wait 2");
		Assert.True(MenuController.instance.isGameScreen);
		Assert.Equal(4, CommonSpace.instance.gameController.levelNum);
		Assert.True(MenuController.instance.dfGame.Find("LevelIntro").IsVisible);
	}

	[Fact]
	public void CellTaps_SelectAndMoveABall_BoardShowsIt_AndACellOffTheBoardIsRefused()
	{
		BootToMap(3);
		BoardData level = new BoardData("scenetest");
		level.FromString("type=Lines\nkind=Survival\nrows=3\ncols=3\ngeneralView=0\nnoAutoCollect=1\nrow=111\nrow=101\nrow=111\n"
			+ "numColors=3\nnumAddNew=0\nchainLength=5\nplayerMoves=20\nplayerCommonTarget=0\nplayerTargets=9/0/0/0/0/0/0/0\n"
			+ "plates=0\nfigures=0\ndifficulty=0\nruby=0.5/0.75/0.95/1\nrubyFull=1.1\n");
		GameData game = Settings.instance.GetGameData(false);
		game.StartBoard(new BoardDataFile(level.type, level.kind), level, null);
		game.persistentData = new PersistentData(new Dictionary<string, object> { { "p", 20 }, { "pa", 20 }, { "cs", 0 },
			{ "s", new List<object> { 0, 0, 0, 0, 0, 0, 0, 0 } },
			{ "balls", new Dictionary<string, object> { { "balls", new List<object> {
				new Dictionary<string, object> { { "r", 0 }, { "c", 0 }, { "ct", 0 } },
				new Dictionary<string, object> { { "r", 2 }, { "c", 2 }, { "ct", 3 } } } } } } });
		MenuController.instance.ShowGame(true, false);
		for (int i = 0; i < 100 && CommonSpace.instance.gameController.state != GameState.PLAYER_IDLE; i++)
		{
			s_host.Execute("frames 5");
		}
		Assert.Contains(" 2  . . b\n 1  . # .\n 0  r . .\n", s_host.Execute("board").Replace("\r", ""));

		Assert.Contains("it has no cell 3 0", s_host.Execute("cell 3 0"));
		s_host.Execute("cell 0 0");
		Assert.Contains("0,0 ball selected", s_host.Execute("board"));
		s_host.Execute("cell 2 0");
		s_host.Execute("wait 3");
		Assert.Contains(" 2  r . b\n 1  . # .\n 0  . . .\n", s_host.Execute("board").Replace("\r", ""));
		Assert.Equal(19, CommonSpace.instance.gameController.GetScoreValues().playerTotalMoves);
	}
}
