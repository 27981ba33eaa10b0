/*
 * Serves levels, tutorials, the play list, map texts and tables from Unity Resources text assets,
 * with levels and tutorials kept in one type-and-kind folder (m_dirName). Every read goes through
 * LoadText, which gives null for a missing path; callers pass that null on, or turn it into false.
 * The listing methods use LoadNames on a folder and add the folder prefix when full names are
 * asked for. LoadBoardData replaces m_boardData, and HasTutorial and LoadTutorial then look for a
 * tutorial with that level's name. Every write only logs a warning, and the two that return bool
 * return false.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The built-in levels and texts: the same names and formats as BoardDataFile, read as text
/// assets from Resources (bd/&lt;TK&gt;/&lt;name&gt;, tut/&lt;TK&gt;/&lt;name&gt;, map/playlist, Goods ...).
/// Built-in data is read-only: every edit is refused and allowEdit is false.
/// </summary>
public class BoardDataAsset : BoardDataFile
{
	public BoardDataAsset(GameType type, GameKind kind)
		: base(type, kind)
	{
		// The base constructor runs first, so this value replaces whatever it set.
		m_allowEdit = false;
	}

	private static string LoadText(string path)
	{
		// The as cast gives null for an asset that is not text, so a non-text asset counts as
		// missing, just like an absent path.
		TextAsset asset = Resources.Load(path) as TextAsset;
		return asset != null ? asset.text : null;
	}

	private static IList<string> LoadNames(string folder, string prefix)
	{
		IList<string> names = new List<string>();
		foreach (Object asset in Resources.LoadAll(folder))
		{
			// Assets whose name starts with "_info_" are left out; with prefix "LS/", an asset
			// "level1" is listed as "LS/level1".
			if (asset is TextAsset && !asset.name.StartsWith("_info_"))
			{
				names.Add(prefix + asset.name);
			}
		}
		return names;
	}

	private void Refuse(string edit)
	{
		Debug.LogWarning("Built-in levels are read-only: " + edit + " refused");
	}

	public override bool BoardDataExists(string name)
	{
		return LoadText("bd/" + m_dirName + "/" + name) != null;
	}

	public override IList<string> GetSavedLevelNames(bool isFullName)
	{
		return LoadNames("bd/" + m_dirName, isFullName ? m_dirName + "/" : string.Empty);
	}

	public override HashSet<string> GetSavedTutorialFullNamesSet()
	{
		return new HashSet<string>(LoadNames("tut/" + m_dirName, m_dirName + "/"));
	}

	public override HashSet<string> GetSavedTutorialNamesSet()
	{
		return new HashSet<string>(LoadNames("tut/" + m_dirName, string.Empty));
	}

	public override string LoadLevelDataRaw(string levelFullName)
	{
		return LoadText("bd/" + levelFullName);
	}

	public override bool LoadBoardData(string name)
	{
		string text = LoadText("bd/" + m_dirName + "/" + name);
		// A missing level leaves the current m_boardData untouched.
		if (text == null)
		{
			return false;
		}
		// A fresh BoardData starts with zero rows and default parameters, so nothing from an
		// earlier level survives; FromString takes the type and kind from the text.
		m_boardData = new BoardData(name);
		m_boardData.FromString(text);
		return true;
	}

	public override string LoadPlayList()
	{
		return LoadText("map/playlist");
	}

	public override bool HasTutorial()
	{
		return m_boardData != null && LoadText("tut/" + m_dirName + "/" + m_boardData.name) != null;
	}

	public override bool TutorialExists(string levelFullName)
	{
		return LoadText("tut/" + levelFullName) != null;
	}

	public override string LoadTutorial()
	{
		return m_boardData == null ? null : LoadText("tut/" + m_dirName + "/" + m_boardData.name);
	}

	public override string[] LoadMapIntro()
	{
		string text = LoadText("map/" + MAP_INTRO_FILE_NAME);
		return text == null ? null : ParseMapIntro(text);
	}

	public override string[] LoadMapEnding()
	{
		string text = LoadText("map/" + MAP_ENDING_FILE_NAME);
		// The ending text goes through the same ParseMapIntro as the intro.
		return text == null ? null : ParseMapIntro(text);
	}

	public override string LoadRubyFactorsByLevel()
	{
		return LoadText(RUBY_FACTORS_BY_LEVEL);
	}

	public override string LoadInventoriesByLevel()
	{
		return LoadText(INVENTORIES_BY_LEVEL);
	}

	public override string LoadLifeByLevelMin()
	{
		return LoadText(LIFE_BY_LEVEL_MIN);
	}

	public override string[] LoadGoods()
	{
		string text = LoadText(GOODS);
		return text == null ? null : ParseGoods(text);
	}

	public override string LoadToolTipText(string name)
	{
		string text = LoadText(TOOL_TIP_FILE_NAME);
		return text == null ? null : ParseInfoFile(text, name);
	}

	public override string LoadTranslations()
	{
		return LoadText(TRANSLATIONS);
	}

	public override void Save()
	{
		// Save and the renames only log the warning and change nothing.
		Refuse("Save");
	}

	public override void Rename(string oldName, string newName)
	{
		Refuse("Rename");
	}

	public override void RenameTutorial(string oldName, string newName)
	{
		Refuse("RenameTutorial");
	}

	public override void CopyTutorial(string oldName, string newName)
	{
		Refuse("CopyTutorial");
	}

	public override void RenameInPlayList(string oldName, string newName)
	{
		Refuse("RenameInPlayList");
	}

	public override bool SavePlayList(string playList)
	{
		Refuse("SavePlayList");
		// The false result tells the caller that nothing was stored.
		return false;
	}

	public override bool SaveTutorial(string tutorial)
	{
		Refuse("SaveTutorial");
		return false;
	}
}
