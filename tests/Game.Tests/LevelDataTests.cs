/*
 * Checks level text and the built-in level data: a BoardData written by GetString reads back to
 * the same text and values, every built-in level listed for the eight type and kind pairs loads,
 * the Shapes Survival playlist names only existing levels, built-in data refuses edits, and
 * RubyMaxLoader reads per-level ruby counts.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Level files (BoardData text), the built-in data (BoardDataAsset over src/Resources) and the ruby counts read from it.
/// </summary>
public class LevelDataTests
{
	/// <summary>
	/// Two types by four kinds give the eight pairs walked in the built-in list test.
	/// </summary>
	static readonly GameType[] Types = { GameType.Lines, GameType.Shapes };
	static readonly GameKind[] Kinds = { GameKind.Survival, GameKind.Terminator, GameKind.Plates, GameKind.Figures };

	[Fact]
	public void LevelWrittenByGetString_ReadsBackEqual()
	{
		BoardData bd = new BoardData(GameType.Shapes, GameKind.Terminator);
		bd.name = "t1";
		bd.rows = 5;
		bd.cols = 7;
		bd.isNoAutoCollect = true;
		// These values come back at 3,6 as asserted below, the Monster spawn point read as 2 and
		// the Burn modifier set next read as 4.
		EditorCellModel cm = new EditorCellModel(3, 6, 1, Direction.Left, (int)SpawnPointType.Monster, 1, 1, 1, 9);
		cm.modifier = (int)CellModifier.Burn;
		cm.cellSwirl.active = true;
		bd.SetCellModel(cm);
		// An Empty cell at 0,0 is read back as a hole.
		bd.SetCellModel(new EditorCellModel(0, 0, CellType.Empty, Direction.None, 0, 0, 0, 0, 0));
		bd.SetRoomModel(new EditorRoomModel(4, 2, 1, 0));
		// Three targets come back padded to eight slots; the monster lines give a queue of 5, the
		// second a ColorFrog, and chest keys keep their order, with none having no inventory type.
		bd.parameters.FromString("chainLength=4\nplayerTargets=1/2/3\nruby=0.4/0.8/1/0\nrubyFull=1.2\n"
			+ "monster=python/2/4\nmonster=frog/3/1\nchest=Hammer/20\nchest=none/5\n");
		string text = bd.GetString();

		BoardData back = new BoardData("t1");
		back.FromString(text);

		// Writing the read-back level again gives the same text, so a round trip loses and
		// reorders nothing.
		Assert.Equal(text, back.GetString());
		// fullName is the type-and-kind prefix, ST for Shapes Terminator, a slash and the name.
		Assert.Equal("ST/t1", back.fullName);
		Assert.True(back.isNoAutoCollect && !back.isGeneralView && back.saved);
		Assert.Equal(new[] { 5, 7 }, new[] { back.rows, back.cols });
		EditorCellModel c = back.GetCell(3, 6);
		Assert.Equal(new object[] { 1, 4, Direction.Left, 2, 1, 1, 1, 9, true },
			new object[] { c.type, c.modifier, c.direction, c.spawnPoint, c.flag, c.plate, c.infoElement, c.cellShot.model, c.cellSwirl.active });
		Assert.True(back.GetCell(0, 0).IsHole());
		Assert.Equal(1, back.GetRoom(4, 2).leftWall);
		BoardDataParams p = back.parameters;
		Assert.Equal(8, p.playerTargets.Length);
		Assert.Equal(3, p.playerTargets[2]);
		Assert.Equal(1.2f, p.rubyFull);
		Assert.Equal(0.8f, p.rubyFactors[1]);
		Assert.Equal(5, p.monsterQueue.GetTotalMonstersCount());
		Assert.Equal(ArtefactType.ColorFrog, p.monsterQueue[1].type);
		Assert.Equal(new List<string> { "Hammer", "none" }, new List<string>(p.chestKeys));
		Assert.Equal(InventoryType.Hammer, p.GetParam("Hammer").inventoryType);
		Assert.Null(p.GetParam("none").inventoryType);
	}

	[Fact]
	public void BuiltInLevels_AreListedAndLoad_AndThePlayListLevelsExist()
	{
		var types = new HashSet<GameType>();
		var kinds = new HashSet<GameKind>();
		int listed = 0;
		foreach (GameType type in Types)
		{
			foreach (GameKind kind in Kinds)
			{
				BoardDataAsset asset = new BoardDataAsset(type, kind);
				foreach (string name in asset.GetSavedLevelNamesArray())
				{
					Assert.True(asset.LoadBoardData(name), name);
					BoardData bd = asset.boardData;
					Assert.Equal(new object[] { type, kind }, new object[] { bd.type, bd.kind });
					// Each listed level's raw file equals GetString of its loaded data.
					Assert.Equal(asset.LoadLevelDataRaw(bd.fullName), bd.GetString());
					listed++;
				}
			}
		}
		// every file under src/Resources/bd
		Assert.Equal(10, listed);

		BoardDataAsset ss = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
		string[] lines = ss.LoadPlayList().Trim().Split('\n');
		Assert.True(lines.Length >= 8);
		foreach (string line in lines)
		{
			// A playlist line may join several full names with '>', each of which must load.
			foreach (string fullName in line.Trim().Split('>'))
			{
				string text = ss.LoadLevelDataRaw(fullName);
				Assert.NotNull(text);
				// Substring(3) drops the two-letter prefix and its slash, as SS/level01 to
				// level01.
				BoardData bd = new BoardData(fullName.Substring(3));
				bd.FromString(text);
				Assert.Equal(fullName, bd.fullName);
				types.Add(bd.type);
				kinds.Add(bd.kind);
			}
		}
		Assert.Equal(new[] { 2, 4 }, new[] { types.Count, kinds.Count });
		Assert.Contains("level01", ss.GetSavedTutorialNamesSet());
		Assert.True(ss.TutorialExists("SS/level01"));
		Assert.True(ss.LoadBoardData("level01"));
		Assert.Equal(2, new Tutorial(ss).Count);
	}

	[Fact]
	public void BuiltInData_RefusesEdits()
	{
		BoardDataAsset asset = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
		Assert.False(asset.allowEdit);
		Assert.False(asset.SavePlayList("SS/x\n"));
		Assert.True(asset.LoadBoardData("level01"));
		// saved is cleared before Save, so a refused save shows as it staying false.
		asset.boardData.saved = false;
		asset.Save();
		Assert.False(asset.boardData.saved);
		Assert.False(asset.SaveTutorial(null));
		Assert.True(asset.TutorialExists("SS/level01"));
	}

	[Fact]
	public void RubyMaxLoader_ReadsTheRubiesOfTheBuiltInLevels()
	{
		RubyMaxLoader loader = new RubyMaxLoader();
		loader.Execute(true);
		Assert.Equal(4, loader.GetMaxRubies(1));
		Assert.Equal(3, loader.GetMaxRubies(2));
		Assert.Equal(3, loader.GetMaxRubies(4));
		// rubyFull=0: the level takes its rubies from RubyFactorsByLevel
		Assert.Equal(-1, loader.GetMaxRubies(7));
	}
}
