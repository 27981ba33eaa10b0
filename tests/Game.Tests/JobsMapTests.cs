/*
 * Boots the whole game on a test host and drives it through the host's text commands, then asserts
 * on what show prints, on controls under "UI Root", and on the singletons that hold the save,
 * lives, rubies and inventory. Boot makes a new log and host for each boot and waits for the map,
 * and tests search s_log for what the services wrote. Many tests set passedLevel in the boot setup
 * so the map opens past the intro. Some write the server store file, parse.json in GAME_DATA, into
 * a fresh data folder and boot again, to act as a new device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The shell, the map and the services from the boot, through the host's commands: the splash,
/// the back key, pause and resume, the drum, playing from the map, the win dialog and the progress after a win, the intro,
/// the code pad and the playlist editor, rubies, lives, gifts, sound, the cloud progress, the server backup and the
/// analytics events.
/// </summary>
[Collection("Engine")]
public class JobsMapTests
{
	/// <summary>
	/// Replaced by each Boot, so only the last booted host is driven.
	/// </summary>
	static GameHost s_host;
	/// <summary>
	/// Everything the host logs during the current boot; tests search it for messages such as the
	/// refused purchase and the level save.
	/// </summary>
	static StringWriter s_log;

	/// <summary>
	/// Boots on the save in GAME_DATA (a new one when fresh) and waits for the map to settle; setup runs before GameScene
	/// loads, as a save read at the boot.
	/// </summary>
	static void Boot(bool fresh, Action setup)
	{
		s_log = new StringWriter();
		s_host = TestData.BootToMap(s_log, fresh, setup);
		Run("wait 6");
	}

	static string Run(string command)
	{
		return s_host.Execute(command);
	}

	/// <summary>The DF control at that path under "UI Root".</summary>
	static dfControl Find(string path)
	{
		// Returns null when no object sits at the path; a missing "UI Root" throws instead.
		Transform control = GameObject.Find("UI Root").transform.Find(path);
		return control == null ? null : control.GetComponent<dfControl>();
	}

	static dfControl Map(string path)
	{
		return Find("MapMenu/" + path);
	}

	static bool IsShown(string path)
	{
		dfControl control = Find(path);
		// A missing control counts as not shown.
		return control != null && control.IsVisible;
	}

	static void WaitFor(Func<bool> done)
	{
		// Up to 200 rounds of 3 frames, with 25 ms of real time slept in each, about 5 s of sleep
		// in all; the condition is asserted at the end, so a timeout fails the test.
		for (int i = 0; i < 200 && !done(); i++)
		{
			Run("frames 3");
			Thread.Sleep(25);
		}
		Assert.True(done());
	}

	/// <summary>The screen point of a checkpoint in front, as show prints it.</summary>
	static string PointAt(string show, string point)
	{
		// show prints a checkpoint as "point_N ... at X Y"; the groups take the signed
		// coordinates, e.g. a line ending "at 120 -40" gives "120 -40" for the tap command.
		Match at = Regex.Match(show, point + " .* at (-?\\d+) (-?\\d+)");
		Assert.True(at.Success, show);
		return at.Groups[1].Value + " " + at.Groups[2].Value;
	}

	/// <summary>From a new install: the intro pages are skipped by a tap each and the tutorial level 1 is won.</summary>
	static void WinTutorialLevel1()
	{
		Boot(true, null);
		// Three taps on the shield go through the intro pages, with a wait after each so the next
		// page is drawn.
		for (int page = 0; page < 3; page++)
		{
			Run("click MapMenu/PanelIntroShield");
			Run("wait 1");
		}
		Run("wait 3");
		Run("click Game/LevelIntro/ButtonPlay");
		Run("wait 7");
		// Moves the ball at row 2 col 3 to row 0 col 2, which wins the tutorial level; the
		// tutorial text and the gift window that follow are then closed.
		Run("cell 2 3");
		Run("wait 1");
		Run("cell 0 2");
		Run("wait 5");
		Run("click Game/PanelTutorText");
		Run("wait 5");
		Run("click RegularGift/WindowRegularGift/ButtonOk");
		Run("wait 5");
		Assert.True(IsShown("Game/PanelWin"));
	}

	[Fact]
	public void SplashBoot_DrawsLoading_ThenShowsTheMap()
	{
		// Boots by hand instead of through BootToMap, so the splash's first frames can be seen;
		// LOADING 0% is searched in the output of both the frame and show.
		s_host = new GameHost(TextWriter.Null);
		TestData.Fresh();
		s_host.Boot(true);
		Assert.Contains("label \"LOADING 0%\"", Run("frames 1") + Run("show"));
		Run("frames 3");
		// After three more frames the percentage is somewhere from 1 to 99.
		Assert.Matches("label \"LOADING [1-9][0-9]?%\"", Run("show"));
		Run("wait 3");
		Assert.True(MenuController.instance.isMapScreen);
	}

	[Fact]
	public void BackKey_ClosesTheDialogFirst_LeavesTheGameForTheMap_AndOnTheMapAsksToQuit()
	{
		// With the lives removed, Play opens the Buy window; the first Escape closes only that
		// window and does not go on to the exit question.
		Boot(true, () => Backup.instance.passedLevel = 1);
		CommonSpace.instance.livesSystem.RemoveLives(false);
		Run("click MapMenu/ButtonPlay");
		Run("wait 1");
		Assert.True(IsShown("Buy"));
		Run("key Escape");
		Run("wait 1");
		Assert.False(IsShown("Buy"));
		Assert.False(IsShown("MapMenu/WindowExit"));

		CommonSpace.instance.livesSystem.AddBoughtLife(1);
		Run("click MapMenu/ButtonPlay");
		Run("wait 2");
		Assert.True(MenuController.instance.isGameScreen);
		Run("key Escape");
		Run("wait 2");
		Assert.True(MenuController.instance.isMapScreen);

		// On the map with nothing open, Escape asks to quit, and Yes ends the host.
		Run("key Escape");
		Run("wait 1");
		Assert.True(IsShown("MapMenu/WindowExit"));
		Run("click MapMenu/WindowExit/ButtonYes");
		Assert.True(s_host.isQuit);
	}

	[Fact]
	public void PauseCommitsTheSave_AndResumeOffersTheGiftThatFellDue()
	{
		// The gift falls due 1.5 s from now, and the save stores that time as ticks counted from
		// start.
		DateTime due = DateTime.UtcNow.AddSeconds(1.5);
		long start = new DateTime(2014, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
		Boot(true, () => {
			Backup.instance.passedLevel = 1;
			Backup.instance.SaveRegularGifts(new PersistentData(new Dictionary<string, object> { { "i", 0 }, { "t", due.Ticks - start } }));
		});
		// The gift must not show before it is due; if the boot took longer than 1.5 s, the check
		// passes anyway.
		Assert.True(DateTime.UtcNow >= due || !IsShown("RegularGift"));
		// passedLevel changes in memory only, and the sleep runs 50 ms past the due time, so the
		// gift is due when the game resumes.
		Backup.instance.passedLevel = 2;
		Thread.Sleep(Math.Max(0, (int)(due - DateTime.UtcNow).TotalMilliseconds) + 50);

		Run("pause");
		// A new Backup, made with non-public constructors allowed, gives 2 only if pause wrote the
		// change to the save.
		Assert.Equal(2, ((Backup)Activator.CreateInstance(typeof(Backup), true)).passedLevel);
		Run("resume");
		Run("wait 1");
		Assert.True(IsShown("RegularGift"));
	}

	[Fact]
	public void DraggingTurnsTheDrum_AndTheLapLabelFollows()
	{
		Boot(true, () => Backup.instance.passedLevel = 1);
		Assert.Contains("point_2 level 2 current", Run("show"));
		for (int i = 0; i < 4; i++)
		{
			// Four drags of 740 pixels down the same column turn the drum.
			Run("drag 240 50 240 790");
			Run("wait 2");
		}
		string show = Run("show");
		// point_1 now carries level 9, no point shows level 2, and the lap label reads 2/2.
		Assert.Contains("point_1 level 9 locked", show);
		Assert.DoesNotContain("point_2 level 2", show);
		Assert.Equal("2/2", Map("PanelEdit/LabelCycle").GetComponent<dfLabel>().Text);
	}

	[Fact]
	public void TapOnAnOpenPointPlaysIt_ALockedOneDoesNothing_AndWithoutLivesTheRefusedPurchaseKeepsTheMap()
	{
		Boot(true, () => Backup.instance.passedLevel = 1);
		// The drag brings point_3 into view; it is locked, so the tap leaves the map on screen.
		Run("drag 240 250 240 600");
		Run("wait 3");
		string show = Run("show");
		Assert.Contains("point_3 level 3 locked", show);
		Run("tap " + PointAt(show, "point_3"));
		Run("wait 3");
		Assert.True(MenuController.instance.isMapScreen);

		CommonSpace.instance.livesSystem.RemoveLives(false);
		Run("click MapMenu/ButtonPlay");
		Run("wait 1");
		Run("click Buy/WindowBuy/ButtonBuy");
		Run("wait 1");
		// The purchase is refused: the log says not paid, lives stay at 0, and the map stays.
		Assert.Contains("not paid", s_log.ToString());
		Assert.Equal(0, CommonSpace.instance.livesSystem.lives);
		Assert.True(MenuController.instance.isMapScreen);
		Run("click Buy/WindowBuy/ButtonCancel");
		Run("wait 1");

		CommonSpace.instance.livesSystem.AddBoughtLife(1);
		// With a bought life, two drags back up bring point_1 into view, and tapping it starts
		// level 1.
		Run("drag 240 600 240 250");
		Run("wait 3");
		Run("drag 240 600 240 250");
		Run("wait 3");
		show = Run("show");
		Assert.Contains("point_1 level 1 unlocked", show);
		Run("tap " + PointAt(show, "point_1"));
		Run("wait 3");
		Assert.True(MenuController.instance.isGameScreen);
		Assert.Equal(1, CommonSpace.instance.gameController.levelNum);
	}

	[Fact]
	public void AfterAWin_TheNextLevelIsCurrent_AndTheWizardStandsOnIt()
	{
		WinTutorialLevel1();
		Run("click Game/PanelWin/ButtonMap");
		Run("wait 8");
		string show = Run("show");
		Assert.Contains("map: current level 2", show);
		Assert.Contains("point_1 level 1 unlocked", show);
		Assert.Contains("point_2 level 2 current", show);
		Assert.Equal(1, Backup.instance.passedLevel);
		// The wizard stands on the checkpoint of the level that is now current.
		Assert.Contains("point_2", Array.ConvertAll(GameObject.FindWithTag("MapContainer").GetComponentsInChildren<MapWizardInteractive>(), w => w.checkPointName));
	}

	[Fact]
	public void FirstRun_ShowsTheIntroPages_AndPlaysLevel1AfterTheLast()
	{
		Boot(true, null);
		// The expected pages come from the asset the map reads its intro from, compared trimmed.
		string[] pages = new BoardDataAsset(GameType.Shapes, GameKind.Survival).LoadMapIntro();
		dfLabel text = Map("PanelTutorText/LabelText").GetComponent<dfLabel>();
		Assert.Equal(pages[0].Trim(), text.Text.Trim());
		// On an intro page, Escape turns the page and does not open the exit question.
		Run("key Escape");
		Run("wait 1");
		Assert.Equal(pages[1].Trim(), text.Text.Trim());
		Assert.False(IsShown("MapMenu/WindowExit"));
		Run("click MapMenu/PanelIntroShield");
		Run("wait 1");
		Run("click MapMenu/PanelIntroShield");
		Run("wait 4");
		Assert.True(MenuController.instance.isGameScreen);
		Assert.Equal(1, CommonSpace.instance.gameController.levelNum);
		// Leaving the game returns to the map with level 1 still current.
		Run("key Escape");
		Run("wait 4");
		Assert.Contains("point_1 level 1 current", Run("show"));
	}

	static void Gui(string text)
	{
		// Any reply text from the gui command fails the test.
		Assert.Equal("", Run("gui " + text));
	}

	static void Code(string digits)
	{
		foreach (char digit in digits)
		{
			// Each digit is its own button named Button plus the digit, e.g. "55" clicks Button5
			// twice.
			Run("click MapMenu/PanelCode/Button" + digit);
		}
		Run("wait 1");
	}

	[Fact]
	public void CornerTaps_OpenTheCodePad_AWrongCodeDoesNothing_AndTheResetCodeClearsProgress()
	{
		Boot(true, () => Backup.instance.passedLevel = 3);
		// Three taps in the left corner open the password pad; three taps in the right corner open
		// the code pad.
		Run("tap 10 795");
		Run("tap 10 795");
		Run("tap 10 795");
		Assert.True(IsShown("MapMenu/PanelPwd"));
		// A wrong password leaves the pad open and the full version off.
		Run("type MapMenu/PanelPwd/TextboxPwd 314159");
		Assert.True(IsShown("MapMenu/PanelPwd"));
		Run("click MapMenu/PanelPwd/ButtonClosePwd");
		Assert.False(Settings.isFullVersion);

		Run("tap 470 795");
		Run("tap 470 795");
		Run("tap 470 795");
		Assert.True(IsShown("MapMenu/PanelCode"));
		Code("55");
		// Clear drops the typed digits without acting, so progress stays at 3.
		Run("click MapMenu/PanelCode/ButtonClear");
		Assert.Equal(3, Backup.instance.passedLevel);
		// This code clears progress: passedLevel drops to 0, the pad closes, and level 1 is
		// current on the map.
		Code("1414");
		Run("wait 3");
		Assert.False(IsShown("MapMenu/PanelCode"));
		Assert.Equal(0, Backup.instance.passedLevel);
		Assert.Contains("map: current level 1", Run("show"));
		Assert.False(Settings.isFullVersion);

		Run("tap 10 795");
		Run("tap 10 795");
		Run("tap 10 795");
		// This password closes the pad and brings the intro's first page back.
		Run("type MapMenu/PanelPwd/TextboxPwd 2718");
		Run("wait 1");
		Assert.False(IsShown("MapMenu/PanelPwd"));
		Assert.Equal(new BoardDataAsset(GameType.Shapes, GameKind.Survival).LoadMapIntro()[0].Trim(), Map("PanelTutorText/LabelText").GetComponent<dfLabel>().Text.Trim());
	}

	[Fact]
	public void PlayListEditor_BehindTheGate_InsertsAndDeletes_AndCancelKeepsThePlayList()
	{
		Boot(true, () => Backup.instance.passedLevel = 1);
		// the editable files' folder, as BoardDataFile finds it
		string root = Path.GetDirectoryName(new BoardDataFile(GameType.Shapes, GameKind.Survival).GetBoardDataBaseDir().TrimEnd('/'));
		Directory.CreateDirectory(Path.Combine(root, "bd", "SS"));
		Directory.CreateDirectory(Path.Combine(root, "map"));
		// Three editable copies of a built-in level give the playlist real files to point to.
		string level = new BoardDataAsset(GameType.Shapes, GameKind.Survival).LoadLevelDataRaw("SS/level08");
		foreach (string name in new[] { "e1", "e2", "e3" })
		{
			File.WriteAllText(Path.Combine(root, "bd", "SS", name + ".txt"), level);
		}
		string playList = Path.Combine(root, "map", "playlist.txt");
		// e3 a substitute of e1, so inserting it moves it out of e1's chain
		File.WriteAllText(playList, "SS/e1>SS/e3\nSS/e2\n");
		// what the gate calls (DFMapEvents.OnCodeChanged), then the editable map from the edit toolbar
		Settings.isFullVersion = true;
		// The label is refreshed and the map reset, shown again, left and reopened, so the edit
		// toolbar draws with the flag on.
		MenuController.instance.UpdateFPSLabel();
		MapController map = GameObject.FindWithTag("MapContainer").GetComponentInChildren<MapController>();
		map.ResetState();
		map.OnShowMap();
		MenuController.instance.ShowMainMenu();
		Run("wait 1");
		MenuController.instance.ShowMap();
		Run("wait 2");
		Assert.Equal("", Run("click MapMenu/PanelEdit/ButtonMap"));
		Run("wait 4");
		Assert.True(map.isEditorMode);

		// Delete followed by Cancel on point_2 leaves the playlist file as it was.
		string point = PointAt(Run("show"), "point_2");
		Run("tap " + point);
		Run("wait 1");
		Gui("Delete");
		Gui("Cancel");
		Assert.Equal("SS/e1>SS/e3\nSS/e2\n", File.ReadAllText(playList));
		// Insert at point_2 puts the chosen e3 before e2 and takes it off e1's line, so the file
		// reads e1, e3, e2.
		Gui("Insert");
		Gui("Shapes Survival");
		Assert.Contains("button \"~ SS/e1\"", Run("show"));
		Gui("~ SS/e3");
		Run("wait 1");
		Assert.Equal("SS/e1\nSS/e3\nSS/e2", File.ReadAllText(playList).Replace("\r", "").Trim());

		// point_2 now holds e3, and Delete followed by OK removes it, leaving e1 and e2.
		Run("tap " + point);
		Run("wait 1");
		Gui("Delete");
		Gui("OK");
		Run("wait 1");
		Assert.Equal("SS/e1\nSS/e2", File.ReadAllText(playList).Replace("\r", "").Trim());

		Run("drag 240 250 240 600");
		Run("wait 3");
		Run("tap " + PointAt(Run("show"), "point_3"));
		Run("wait 1");
		// Set on point_3 assigns e3 there, and the map still lists point_3 at level 3.
		Gui("Set");
		Gui("SS/e3");
		Run("wait 1");
		Assert.Contains("point_3 level 3", Run("show"));
		// The flag is static, so it is set back here and does not carry into later tests.
		Settings.isFullVersion = false;
	}

	[Fact]
	public void TheWinShowsLevelScoreAndBest_TheFrontierGivesItsBooster_AndNextOpensTheNextLevel()
	{
		WinTutorialLevel1();
		Assert.Equal("Level 1", Find("Game/PanelWin/LabelName").GetComponent<dfLabel>().Text);
		// The tutorial win scores 950, shown both as this score and as the best; reaching the
		// frontier brings the Hammer count to 2.
		Assert.Equal("950", Find("Game/PanelWin/PanelScore/LabelScore").GetComponent<dfLabel>().Text);
		Assert.Equal("950", Find("Game/PanelWin/PanelLastScore/LabelScore").GetComponent<dfLabel>().Text);
		Assert.Equal(2, Inventory.instance.CountOf(InventoryType.Hammer));
		Run("click Game/PanelWin/ButtonNext");
		Run("wait 8");
		Assert.True(IsShown("Game/LevelIntro"));
		Assert.Equal(2, CommonSpace.instance.gameController.levelNum);
	}

	[Fact]
	public void TheScoreBarMarksTheRubiesLeft_AndAfterTheWinTheMapShowsTheBestAndTheFreeOnes()
	{
		WinTutorialLevel1();
		Assert.False(IsShown("Game/ProgressScore/Star3"));
		Assert.True(IsShown("Game/ProgressScore/Star4"));
		Assert.True(IsShown("Game/ProgressScore/Sign4"));
		Run("click Game/PanelWin/ButtonMap");
		Run("wait 8");
		Assert.Equal(3, CommonSpace.instance.levelsRubySystem.GetStarsForLevel(1));
		Assert.Contains("point_1 level 1 unlocked rubies to win 1", Run("show"));
		Assert.Equal("3/6", Map("LabelProgress").GetComponent<dfLabel>().Text);
		// a worse replay keeps the best
		CommonSpace.instance.levelsRubySystem.SaveLevelAndAddRubies(1, 500, 1);
		Assert.Equal(3, CommonSpace.instance.levelsRubySystem.GetStarsForLevel(1));
		Assert.Equal(950, CommonSpace.instance.levelsRubySystem.GetScoreForLevel(1));
	}

	/// <summary>Moves a ball the board command shows to a free cell beside it (one a wall does not shut off).</summary>
	static void MoveABall()
	{
		// playerTotalMoves counts down, so a move is confirmed once it drops below the count taken
		// here.
		int moves = CommonSpace.instance.gameController.GetScoreValues().playerTotalMoves;
		Dictionary<string, char> cells = new Dictionary<string, char>();
		// Each board row prints as its number, two spaces, then one space-separated mark per cell;
		// a letter is taken as a ball and '.' as a free cell.
		foreach (Match row in Regex.Matches(Run("board"), "^ *(\\d+)  (.*)$", RegexOptions.Multiline))
		{
			string[] marks = row.Groups[2].Value.Trim().Split(' ');
			for (int c = 0; c < marks.Length; c++)
			{
				cells[row.Groups[1].Value + " " + c] = marks[c][0];
			}
		}
		foreach (KeyValuePair<string, char> ball in cells)
		{
			if (!char.IsLetter(ball.Value)) continue;
			string[] rc = ball.Key.Split(' ');
			int r = int.Parse(rc[0]), c = int.Parse(rc[1]);
			// Tries the four side neighbours; a key missing from the dictionary is off the board.
			foreach (string free in new[] { (r + 1) + " " + c, (r - 1) + " " + c, r + " " + (c + 1), r + " " + (c - 1) })
			{
				char mark;
				if (cells.TryGetValue(free, out mark) && mark == '.')
				{
					Run("cell " + ball.Key);
					Run("cell " + free);
					Run("wait 3");
					// If the move left the count unchanged, the loop goes on to the next ball and
					// neighbour.
					if (CommonSpace.instance.gameController.GetScoreValues().playerTotalMoves < moves) return;
				}
			}
		}
		Assert.Fail("no ball to move");
	}

	static void PlayLevel2AndLeave(bool move)
	{
		Run("click MapMenu/ButtonPlay");
		Run("wait 2");
		Run("click Game/LevelIntro/ButtonPlay");
		Run("wait 4");
		if (move)
		{
			MoveABall();
		}
		Run("click Game/PanelBottomBarMain/PanelLeftMenu/ButtonMenu");
		Run("wait 1");
		// Without a move, Exit goes straight back to the map; after a move, the give-up dialog
		// opens first.
		Run("click Game/PanelBottomBarMain/PanelLeftMenu/SpriteBg/ButtonExit");
		Run("wait 1");
		if (move)
		{
			// Escape closes the give-up dialog and lets go of the input, so it opens again
			Run("key Escape");
			Run("wait 1");
			Assert.False(IsShown("Game/PanelGiveUp"));
			Assert.Equal("", Run("click Game/PanelBottomBarMain/PanelLeftMenu/ButtonMenu"));
			Run("wait 1");
			Assert.Equal("", Run("click Game/PanelBottomBarMain/PanelLeftMenu/SpriteBg/ButtonExit"));
			Run("wait 1");
			Assert.Equal("", Run("click Game/PanelGiveUp/ButtonYes"));
		}
		Run("wait 3");
		Assert.True(MenuController.instance.isMapScreen);
	}

	[Fact]
	public void GivingUpAfterAMoveCostsALife_LeavingBeforeOneDoesNot_AndTheLastOneSchedulesANotification()
	{
		Boot(true, () => {
			Backup.instance.passedLevel = 1;
			// The boot save holds one life, as the first check confirms.
			Backup.instance.SaveLives(new PersistentData(new Dictionary<string, object> {
				{ "l", 1 }, { "i", 1800 }, { "d", DateTime.UtcNow.AddMinutes(20) }, { "lvl", 1 } }));
		});
		PlayLevel2AndLeave(false);
		Assert.Equal(1, CommonSpace.instance.livesSystem.lives);
		PlayLevel2AndLeave(true);
		Assert.Equal(0, CommonSpace.instance.livesSystem.lives);
		// Losing the last life logs the notification text, and the map shows 0 lives and a timer
		// from 0:00 to 19:59.
		Assert.Contains("You got one life!", s_log.ToString());
		Assert.Equal("0", Map("PanelLives/LabelLives").GetComponent<dfLabel>().Text);
		Assert.Matches("^1?[0-9]:[0-5][0-9]$", Map("PanelLives/LabelTime").GetComponent<dfLabel>().Text);
	}

	[Fact]
	public void ADueGift_GivesThreeOfItsBooster_AndStartsTheNextWait()
	{
		Boot(true, () => {
			Backup.instance.passedLevel = 3;
			// A due time of 0 makes the gift at index 0 due at once.
			Backup.instance.SaveRegularGifts(new PersistentData(new Dictionary<string, object> { { "i", 0 }, { "t", 0L } }));
		});
		Assert.True(IsShown("RegularGift"));
		string name = Find("RegularGift/WindowRegularGift/LabelTitle").GetComponent<dfLabel>().Text;
		// The gift's type is found by matching the window title against each booster's name.
		InventoryType gift = Array.Find((InventoryType[])Enum.GetValues(typeof(InventoryType)),
			type => CommonSpace.instance.goods.GetBoosterName(type) == name);
		int count = Inventory.instance.Get(gift).count;
		Run("click RegularGift/WindowRegularGift/ButtonOk");
		Run("wait 1");
		Assert.Equal(count + 3, Inventory.instance.Get(gift).count);
		// The gift index moves on to 1 for the next wait.
		Assert.Equal(1, Helper.ToInt(Backup.instance.LoadRegularGifts().dict["i"]));
		Assert.False(IsShown("RegularGift"));
	}

	[Fact]
	public void MusicAndSoundOff_AreKeptInTheSave_AndShownAtTheNextBoot()
	{
		Boot(true, () => Backup.instance.passedLevel = 1);
		Run("click MapMenu/PanelBottomBarMain/PanelLeftMenu/ButtonMenu");
		Run("wait 1");
		Run("check MapMenu/PanelBottomBarMain/PanelLeftMenu/SpriteBg/CheckboxMusic on");
		Run("check MapMenu/PanelBottomBarMain/PanelLeftMenu/SpriteBg/CheckboxSound on");
		Assert.True(CommonSpace.instance.isSoundMuted);
		Assert.False(GameObject.FindWithTag("AudioMusic").GetComponent<MusicManager>().isMusic);
		// pause commits the save that the second boot reads.
		Run("pause");

		Boot(false, null);
		Assert.False(Backup.instance.music);
		Assert.True(CommonSpace.instance.isSoundMuted);
		Run("click MapMenu/PanelBottomBarMain/PanelLeftMenu/ButtonMenu");
		Run("wait 1");
		Assert.Contains("CheckboxMusic (dfCheckbox) [x]", Run("show"));
	}

	[Fact]
	public void SignedIn_TheProgressGoesToTheServer_AndAnotherDeviceAdoptsIt()
	{
		// GAME_PLAYER is process-wide, so its value is kept here and restored in finally.
		string player = Environment.GetEnvironmentVariable("GAME_PLAYER");
		try
		{
			// a win while signed out is kept as pending; signed in on the same device, the retry sends it
			Environment.SetEnvironmentVariable("GAME_PLAYER", null);
			WinTutorialLevel1();
			Run("click Game/PanelWin/ButtonMap");
			Run("wait 5");
			string parse = Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA"), "parse.json");
			// While signed out, the server store has no GameData rows.
			Assert.DoesNotContain("GameData", File.ReadAllText(parse));
			Environment.SetEnvironmentVariable("GAME_PLAYER", "p-" + Guid.NewGuid().ToString("N"));
			Boot(false, null);
			// The long wait gives the retry time to send the pending win.
			Run("wait 300");
			JsonNode row = JsonNode.Parse(File.ReadAllText(parse))["GameData"][0];
			// The row holds the win's level and rubies, 1 and 3.
			Assert.Equal("1 3", row["lvl"] + " " + row["stars"]);
			Backup.instance.passedLevel = 4;
			CommonSpace.instance.UpdateSocial();
			WaitFor(() => s_log.ToString().Contains("DBParse.SaveLevel OK: " + Environment.GetEnvironmentVariable("GAME_PLAYER") + ", 4,"));
			Run("click MapMenu/PanelBottomBarMain/PanelRightMenu/ButtonMenu");
			Run("wait 1");
			Run("click MapMenu/PanelBottomBarMain/PanelRightMenu/SpriteBg/Button1");
			Assert.Contains("achievements screen", s_log.ToString());

			// a new device: no save, and the server's whole-save copy left out
			JsonObject store = JsonNode.Parse(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA"), "parse.json"))).AsObject();
			// Without Backup, only the per-level rows are left, so the new device has to rebuild
			// its progress from them.
			store.Remove("Backup");
			TestData.Fresh();
			Directory.CreateDirectory(Environment.GetEnvironmentVariable("GAME_DATA"));
			File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA"), "parse.json"), store.ToJsonString());
			Boot(false, () => Backup.instance.gaFirstPlay = 1);
			// The progress read from the rows gives passedLevel 4 and makes level 5 current.
			WaitFor(() => CommonSpace.instance.mapModel.GetCurrentLevelNum() == 5);
			Assert.Equal(4, Backup.instance.passedLevel);
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_PLAYER", player);
		}
	}

	[Fact]
	public void TheFirstPlayOfTheTutorial_SendsItsFunnelEvents_AndOneWinIsReportedOnce()
	{
		WinTutorialLevel1();
		string log = s_log.ToString();
		Assert.Contains("[AdX] app open", log);
		Assert.Contains("[GA] design FNL:FIRST:PASSINTRO = 1", log);
		Assert.Contains("[GA] design FNL:LVL:INTRO:001 = 1", log);
		Assert.Contains("[GA] design FNL:TUT:SRC:001 = 1", log);
		// Each of these events appears exactly once in the log, however many frames the win took.
		Assert.Single(Regex.Matches(log, "PASS:TRY:001"));
		Assert.Single(Regex.Matches(log, "s=TUTOR_END l=1"));
	}

	[Fact]
	public void APauseBacksTheSaveUpOnTheServer_AndANewDeviceBootsIntoIt()
	{
		Boot(true, () => Backup.instance.passedLevel = 3);
		Run("pause");
		string store = Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA"), "parse.json");
		// pause uploads the save; the store file is polled until it holds PASSED_LEVEL.
		WaitFor(() => File.Exists(store) && File.ReadAllText(store).Contains("PASSED_LEVEL"));

		string json = File.ReadAllText(store);
		// The store is copied into a fresh data folder, and the boot from it gives passedLevel 3
		// with level 4 current.
		TestData.Fresh();
		Directory.CreateDirectory(Environment.GetEnvironmentVariable("GAME_DATA"));
		File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA"), "parse.json"), json);
		Boot(false, null);
		Assert.Equal(3, Backup.instance.passedLevel);
		Assert.Contains("map: current level 4", Run("show"));
	}
}
