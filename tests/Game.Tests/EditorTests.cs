/*
 * Drives the level editor the way a player would, through its IMGUI items and taps on the editor
 * board, then checks the saved file and the played level against what was edited. Each test boots
 * to the map through OpenEditor, which keeps the host in s_host for the taps. Gui presses an item
 * and runs two frames, so the panel it opens is drawn before the next lookup. Field and Tool then
 * search Engine.guiItems, the items of the last drawn frame. The Editor, Cells and Balls
 * properties look their objects up by tag on every read, so they follow the scene as it stands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The level and tutorial editor in the booted game, driven as a player would: its IMGUI buttons and fields, taps on
/// the editor board's cells and walls (GameScene's editor).
/// </summary>
[Collection("Engine")]
public class EditorTests
{
	/// <summary>
	/// Set by OpenEditor and read by Tap; each test boots again, so it only holds the current
	/// boot's host.
	/// </summary>
	static GameHost s_host;

	/// <summary>
	/// setup goes to TestData.BootToMap with a fresh save, and the editor is opened only after the
	/// boot and given two frames to draw.
	/// </summary>
	static void OpenEditor(Action setup = null)
	{
		s_host = TestData.BootToMap(TextWriter.Null, true, setup);
		MenuController.instance.ShowEditor(false);
		Engine.RunFrames(2);
	}

	static EditorController Editor
	{
		get { return GameObject.FindWithTag("EditorController").GetComponent<EditorController>(); }
	}

	static EditorBoardCells Cells
	{
		get { return GameObject.FindWithTag("EditorBoard").GetComponent<EditorBoardCells>(); }
	}

	static EditorBoardBalls Balls
	{
		get { return GameObject.FindWithTag("EditorBoard").GetComponent<EditorBoardBalls>(); }
	}

	/// <summary>Presses an IMGUI item; a panel it opens draws from the second frame on.</summary>
	static void Gui(string text)
	{
		Engine.PressGui(text);
		Engine.RunFrames(2);
		Assert.True(Engine.guiPressHit, text);
	}

	/// <summary>Fills the text field drawn next after the label.</summary>
	static void Field(string label, string text)
	{
		// Items are in drawing order, so the first textfield after the label belongs to it; the
		// label must match exactly, quotes included.
		IList<string> items = Engine.guiItems;
		int i = items.IndexOf("label \"" + label + "\"");
		Assert.True(i >= 0, label);
		while (!items[i].StartsWith("textfield "))
		{
			i++;
		}
		// The second space-separated word of the item is the field's id, e.g. an item starting
		// "textfield 3" fills field 3.
		Engine.SetGuiText(int.Parse(items[i].Split(' ')[1]), text);
		Engine.RunFrames(1);
	}

	/// <summary>Opens GUIMain's tool grid with the tool button (which shows the current tool) and picks a tool.</summary>
	static void Tool(string texture)
	{
		// The tool button is the first button whose caption begins with "[", the way the current
		// tool is shown.
		string toolButton = Array.Find(new List<string>(Engine.guiItems).ToArray(), s => s.StartsWith("button \"["));
		// Substring(8, Length - 9) drops the eight characters of button, a space and the opening
		// quote, plus the closing quote: button "[Ground]" gives [Ground], the text Gui presses.
		Gui(toolButton.Substring(8, toolButton.Length - 9));
		Gui("[" + texture + "]");
	}

	static void Tap(Transform t)
	{
		// The tap lands on the screen point where the main camera draws the object's world
		// position.
		s_host.Tap(Camera.main.WorldToScreenPoint(t.position));
	}

	static void Tap(int row, int col)
	{
		Tap(Cells.GetCell(row, col).transform);
	}

	[Fact]
	public void LevelMadeInTheEditor_IsSavedReadBackEqual_AndPlays()
	{
		// external storage that cannot be written (a file where the folder would be): the app's folder is used
		OpenEditor(() =>
		{
			// A file named ColorLines in place of that folder leaves the external storage
			// unwritable, so the board folder is checked below to start under
			// persistentDataPath/bd/.
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "sdcard"));
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "sdcard", "ColorLines"), "");
		});
		// An eight-hex-digit random suffix keeps the name apart from files left by earlier runs.
		string name = "edit" + Guid.NewGuid().ToString("N").Substring(0, 8);
		// ROWS 9 -> 6, then COLS (still 9) -> 5
		Gui("9");
		Gui("6");
		Gui("9");
		Gui("5");
		// Create builds the board from the chosen sizes, 6 rows by 5 columns.
		Gui("Create");
		Assert.Equal(new[] { 6, 5 }, new[] { Editor.boardData.rows, Editor.boardData.cols });

		Tool("Ground");
		Tap(0, 0);
		Tool("Lock");
		Tap(1, 1);
		Tool("Burn");
		Tap(2, 2);
		Tool("SpawnBall");
		Tap(3, 3);
		Tool("ShootTop");
		Tap(4, 4);
		Tool("ArrowCW");
		// Two taps with ArrowCW leave the cell's direction at Direction.Right, as the read-back
		// asserts.
		Tap(5, 0);
		Tap(5, 0);
		Tool("Source");
		// Source goes on a wall, not a cell: the left wall of room (2, 1), read back as leftWall
		// 1.
		Tap(Cells.GetRoomModel(2, 1).leftWallView.transform);

		Field("Name", name);
		// The caption starts with a space, and Gui needs the exact text.
		Gui(" General view");
		Gui("Params");
		Field("Chain length", "4");
		Field("Moves", "25");
		Gui("Close params");
		Gui("Save");
		Assert.True(Editor.boardData.saved);

		GameData menu = Settings.instance.GetMenuData();
		BoardDataFile file = new BoardDataFile(menu.type, menu.kind);
		Assert.True(file.LoadBoardData(name));
		Assert.StartsWith(Application.persistentDataPath + "/bd/", file.GetBoardDataDir());
		BoardData back = file.boardData;
		// The serialized strings compare the whole board at once; the asserts after it pin each
		// edited cell.
		Assert.Equal(Editor.boardData.GetString(), back.GetString());
		Assert.True(back.GetCell(0, 0).IsHole());
		Assert.True(back.GetCell(1, 1).isLocking && back.GetCell(2, 2).isBurning);
		Assert.Equal((int)SpawnPointType.Ball, back.GetCell(3, 3).spawnPoint);
		Assert.Equal(1, back.GetCell(4, 4).cellShot.model);
		Assert.Equal(Direction.Right, back.GetCell(5, 0).direction);
		Assert.Equal(1, back.GetRoom(2, 1).leftWall);
		Assert.True(back.isGeneralView && !back.isNoAutoCollect);
		Assert.Equal(new[] { 4, 25 }, new[] { back.parameters.chainLength, back.parameters.playerMoves });

		Gui("Save and Play");
		GameController gc = CommonSpace.instance.gameController;
		s_host.Execute("frames 30");
		s_host.Execute("click Game/LevelIntro/ButtonPlay");
		// Save and Play starts the level; after the intro's Play, the loop waits up to 100 rounds
		// of 5 frames for PLAYER_IDLE.
		for (int i = 0; i < 100 && gc.state != GameState.PLAYER_IDLE; i++)
		{
			s_host.Execute("frames 5");
		}
		Assert.Equal(GameState.PLAYER_IDLE, gc.state);
		Assert.Equal(back.fullName, gc.boardData.fullName);
		BoardCells cells = gc.boardBalls.boardCells;
		Assert.True(cells.GetCellModel(0, 0).IsHole() && cells.GetCellModel(1, 1).isLocking);
		Assert.Equal(1, cells.GetRoomModel(2, 1).leftWall);
	}

	[Fact]
	public void TutorialStepBoards_WithTheirPythons_AreKeptPerStep_AndShownAgain()
	{
		OpenEditor();
		string name = "tut" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Gui("Create");
		Field("Name", name);
		Gui("Tutorial");

		// The Color 2 button places balls whose colorType reads back as 1.
		Gui("Color 2");
		Tap(2, 2);
		Gui("Monsters");
		Gui("Python");
		// Two taps with the Python tool make one python of two cells, saved as one entry whose m
		// list has two items.
		Tap(4, 4);
		Tap(4, 5);

		Gui("Steps");
		Gui("Add step");
		// an empty step shows the board as it stands
		Assert.NotNull(Balls.GetBallModel(2, 2));
		Gui("Actions");
		Gui("Delete");
		// The Delete action removes the ball only from the new step's board; the first step still
		// has it.
		Tap(2, 2);
		Assert.Null(Balls.GetBallModel(2, 2));

		Gui("Steps");
		Gui("Prev step");
		EditorBallModel ball = Balls.GetBallModel(2, 2);
		Assert.Equal(1, ball.colorType);
		Assert.True(Balls.GetBallModel(4, 4).isPython && Balls.GetBallModel(4, 5).isPython);
		Gui("Next step");
		Assert.Null(Balls.GetBallModel(2, 2));

		Gui("Close tutorial");
		GameData menu = Settings.instance.GetMenuData();
		BoardDataFile file = new BoardDataFile(menu.type, menu.kind);
		Assert.True(file.LoadBoardData(name));
		Tutorial tutorial = new Tutorial(file);
		// Two steps were made: the first with three balls, the second with two after the delete.
		Assert.Equal(2, tutorial.Count);
		tutorial.FirstStep();
		IDictionary<string, object> first = tutorial.currentStep.dict;
		Assert.Equal(3, ((IList<object>)first["balls"]).Count);
		IDictionary<string, object> python = (IDictionary<string, object>)((IList<object>)first["pythons"])[0];
		Assert.Equal(2, ((IList<object>)python["m"]).Count);
		tutorial.NextStep();
		Assert.Equal(2, ((IList<object>)tutorial.currentStep.dict["balls"]).Count);
	}
}
