/*
 * Tracks the player's best score and rubies for each level and decides how many rubies each level
 * can award. LevelsRubySystem keeps counts of free and used rubies and a map of LevelScore
 * entries, and saves both through Backup whenever they change. A level's maximum rubies come first
 * from RubyMaxLoader, which counts the positive values on the level file's ruby line. Otherwise
 * they come from LevelsRubyFactorsTable, whose text lines are parsed into RubyFactorsData. Init
 * must run before scores are read or saved, since it creates the table and loads the stored data.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/**
 * The ruby factors per level. The table is loaded from a text file whose
 * lines have the form "level=factors"; a level uses the factors of the
 * nearest level at or below it.
 */
public class LevelsRubyFactorsTable
{
	/// <summary>
	/// Sorted by level so GetRubyFactorsData can stop at the first key above the requested level.
	/// </summary>
	private IDictionary<int,RubyFactorsData> m_table;
	private RubyFactorsData m_defaultData;
	/// <summary>
	/// Holds a result for each requested level, including levels resolved to the default; emptied
	/// only by Clear.
	/// </summary>
	private IDictionary<int,RubyFactorsData> m_cache;
	private bool m_isLoaded;

	public LevelsRubyFactorsTable()
	{
		m_table = new SortedDictionary<int,RubyFactorsData>();
		m_defaultData = new RubyFactorsData(null);
		m_cache = new Dictionary<int,RubyFactorsData>();
	}

	public RubyFactorsData GetRubyFactorsData(int level)
	{
		Load();
		if(m_cache.ContainsKey(level))
			return m_cache[level];

		// Picks the entry with the largest key not above level, e.g. keys 1, 10 and 20 give entry
		// 10 for level 15; a level below every key gets the default factors.
		RubyFactorsData data = m_defaultData;
		foreach(KeyValuePair<int,RubyFactorsData> pair in m_table)
		{
			if(pair.Key > level)
				break;
			else
				data = pair.Value;
		}

		m_cache[level] = data;
		return data;
	}

	public int GetMaxRubies(int level)
	{
		return GetRubyFactorsData(level).max;
	}

	public void Clear()
	{
		if(m_isLoaded)
		{
			m_table.Clear();
			m_cache.Clear();
			m_isLoaded = false;
		}
	}

	/**
	 * Load the table of ruby factors per level.
	 */
	public void Load()
	{
		if(m_isLoaded)
			return;

		// The flag is set before reading. A call that throws partway, such as int.Parse on a
		// non-numeric key or Add on a repeated level, leaves the table partly filled, and it is
		// not reread until Clear.
		m_isLoaded = true;
		string content = LoadString();
		if(content != null)
		{
			string[] lines = content.Split('\n');
			foreach(string line in lines)
			{
				// Lines without '=' are skipped; Trim removes a trailing '\r' from the key and the
				// value.
				string[] lineData = line.Split('=');
				if(lineData.Length > 1)
				{
					this.m_table.Add(int.Parse(lineData[0].Trim()), new RubyFactorsData(lineData[1].Trim()));
				}
			}
		}
	}

	/**************************************************************************/
	private string LoadString()
	{
		string content = null;
		/**
		 * The user local file can contain information more updated than
		 * built-in assets.
		 */
		if(Settings.isFullVersion)
		{
			BoardDataFile dataFile = new BoardDataFile(GameType.Shapes, GameKind.Survival);
			content = dataFile.LoadRubyFactorsByLevel();
			if(content == null)
			{
				dataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
				content = dataFile.LoadRubyFactorsByLevel();
			}
		}
		else
		{
			BoardDataFile dataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
			content = dataFile.LoadRubyFactorsByLevel();
		}
		return content;
	}
}

/**
 * Keeps the scores and rubies won per level, and the free and used rubies
 * of the player.
 */
public class LevelsRubySystem
{
	public const int BONUS_RUBIES = 6;

	private int m_freeRubies;
	private int m_usedRubies;
	private IDictionary<int,LevelScore> m_mapLevelsScores;
	private LevelsRubyFactorsTable m_table;
	private RubyMaxLoader m_rubyMaxLoader = new RubyMaxLoader();

	public void Init()
	{
		m_table = new LevelsRubyFactorsTable();
		LoadRubies();
		LoadLevels();
	}

	/// <summary>
	/// Reads the map without a null check, so Init must have run first; the same holds for
	/// MakeAllNotSaved.
	/// </summary>
	public long totalScore
	{
		get
		{
			long total = 0;
			foreach(KeyValuePair<int,LevelScore> pair in m_mapLevelsScores)
				total += pair.Value.score;

			return total;
		}
	}

	public void LoadMaxRubies()
	{
		// Reads from the built-in asset; once loaded it does nothing until the loader is cleared.
		m_rubyMaxLoader.Execute(true);
	}

	public RubyMaxLoader rubyMaxLoader
	{
		get { return m_rubyMaxLoader; }
	}

	public int GetMaxRubies(int levelNum)
	{
		// The loader returns -1 for levels without an entry, and the factors table then supplies
		// its count of positive factors.
		int max = rubyMaxLoader.GetMaxRubies(levelNum);
		if(max < 0)
			max = m_table.GetMaxRubies(levelNum);

		return max;
	}

	public void ClearTable()
	{
		if(m_table != null)
			m_table.Clear();
	}

	public bool SaveLevelAndAddRubies(int level, int score, int stars)
	{
		// True only when the call raised the level's stored ruby count.
		return SaveLevel(level, score, stars) > 0;
	}

	public LevelsRubyFactorsTable levelsStarsFactorTable
	{
		get { return m_table; }
	}

	public bool isReadyForBonus
	{
		get { return m_freeRubies >= BONUS_RUBIES; }
	}

	public int freeRubies
	{
		get { return m_freeRubies; }
	}

	public int totalRubies
	{
		get { return m_freeRubies + m_usedRubies; }
	}

	public bool ConsumeBonus()
	{
		bool consumed = false;
		// Moves a batch from free to used, e.g. 8 free and 0 used become 2 and 6, leaving
		// totalRubies unchanged; with fewer than six free rubies nothing changes and nothing is
		// saved.
		if(m_freeRubies >= BONUS_RUBIES)
		{
			m_freeRubies -= BONUS_RUBIES;
			m_usedRubies += BONUS_RUBIES;
			consumed = true;
			SaveRubies();
		}
		return consumed;
	}

	public LevelScore GetLevelScore(int levelNum)
	{
		if(m_mapLevelsScores == null || !m_mapLevelsScores.ContainsKey(levelNum))
			return null;

		return m_mapLevelsScores[levelNum];
	}

	public int GetStarsForLevel(int levelNum)
	{
		LevelScore levelScore = GetLevelScore(levelNum);
		// Returns the stored rubies for the level, or 0 when the level has no entry.
		return levelScore == null ? 0 : levelScore.rubies;
	}

	public float GetScoreForLevel(int levelNum)
	{
		LevelScore levelScore = GetLevelScore(levelNum);
		return levelScore == null ? 0 : levelScore.score;
	}

	public IList<LevelScore> FindSocialNotSaved()
	{
		IList<LevelScore> list = new List<LevelScore>();
		if(m_mapLevelsScores != null)
		{
			foreach(KeyValuePair<int,LevelScore> pair in m_mapLevelsScores)
			{
				LevelScore levelScore = pair.Value;
				if(levelScore.isSocialNotSaved)
					list.Add(levelScore);
			}
		}
		return list;
	}

	public void MakeAllNotSaved()
	{
		foreach(KeyValuePair<int,LevelScore> pair in m_mapLevelsScores)
			pair.Value.SocialNotSaved();

		SaveLevels();
	}

	public void Reset()
	{
		m_freeRubies = 0;
		m_usedRubies = 0;
		m_mapLevelsScores = new Dictionary<int,LevelScore>();
		// Clearing the table makes the next factor lookup reload it.
		ClearTable();
		SaveLevels();
		SaveRubies();
	}

	private void AddLevelScore(LevelScore levelScore)
	{
		if(m_mapLevelsScores == null)
			m_mapLevelsScores = new Dictionary<int,LevelScore>();

		m_mapLevelsScores[levelScore.levelNum] = levelScore;
	}

	/**
	 * Returns the count of new rubies won in the level.
	 */
	private int SaveLevel(int levelNum, int score, int rubies)
	{
		int newRubies = 0;
		LevelScore levelScore = GetLevelScore(levelNum);
		if(levelScore == null)
		{
			// A first result grants all of its rubies.
			newRubies = rubies;
			levelScore = new LevelScore(levelNum, score, rubies, score > 0);
			AddLevelScore(levelScore);
			AddStars(rubies);
			SaveLevels();
		}
		else if(score > levelScore.score || rubies > levelScore.rubies)
		{
			int oldRubies = levelScore.rubies;
			// Score and rubies are each kept at their best, e.g. stored 500 and 2 with a new 400
			// and 3 stores 500 and 3 and grants one ruby.
			newRubies = Mathf.Max(rubies - oldRubies, 0);
			levelScore.UpdateScoreStars(Mathf.Max(score, levelScore.score), Mathf.Max(rubies, oldRubies));
			if(newRubies > 0)
				AddStars(newRubies);

			SaveLevels();
		}
		else if(levelScore.score > 0)
		{
			// Without any improvement the entry is only marked through SocialNotSaved, and nothing
			// is written.
			levelScore.SocialNotSaved();
		}
		return newRubies;
	}

	private void AddStars(int count)
	{
		m_freeRubies += count;
		if(count != 0)
			SaveRubies();
	}

	private bool AddStarsForLevel(int level, int stars)
	{
		int oldStars = GetStarsForLevel(level);
		int newStars = Mathf.Max(0, stars - oldStars);
		if(newStars > 0)
			AddStars(newStars);

		return newStars > 0;
	}

	public void SaveLevels()
	{
		if(m_mapLevelsScores != null)
		{
			// Each LevelScore is stored in its dictionary form in one list under "ls".
			IList<object> list = new List<object>(m_mapLevelsScores.Count);
			foreach(KeyValuePair<int,LevelScore> pair in m_mapLevelsScores)
				list.Add(pair.Value.ToDict());

			IDictionary<string,object> dict = new Dictionary<string,object>()
			{
				{ "ls", list }
			};
			PersistentData data = new PersistentData(dict);
			Backup.instance.SaveLevelsScores(data);
		}
	}

	private void LoadLevels()
	{
		// Starts from an empty map. Entries read before an exception are kept, a later entry for
		// the same level overwrites an earlier one, and null results from FromDict are dropped.
		m_mapLevelsScores = new Dictionary<int,LevelScore>();
		PersistentData data = Backup.instance.LoadLevelsScores();
		if(data != null)
		{
			try
			{
				IList<object> list = (IList<object>)data.dict["ls"];
				foreach(object item in list)
				{
					LevelScore levelScore = LevelScore.FromDict(item as IDictionary<string,object>);
					if(levelScore != null)
						m_mapLevelsScores[levelScore.levelNum] = levelScore;
				}
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	private void SaveRubies()
	{
		IDictionary<string,object> dict = new Dictionary<string,object>()
		{
			{ "used_st", m_usedRubies },
			{ "free_st", m_freeRubies }
		};
		PersistentData data = new PersistentData(dict);
		Backup.instance.SaveRubies(data);
	}

	private void LoadRubies()
	{
		PersistentData data = Backup.instance.LoadRubies();
		if(data != null)
		{
			// Without stored data both counts keep their current values, which are zero on a fresh
			// instance.
			m_freeRubies = Helper.ToInt(data.dict["free_st"]);
			m_usedRubies = Helper.ToInt(data.dict["used_st"]);
		}
	}
}

/**
 * This class contains the factors for each level.
 */
public class RubyFactorsData
{
	public const int MAX_RUBIES = 4;
	public const float DEFAULT_FULL = 1.1f;
	public const int DEFAULT_COUNT = 1000; // a big number

	public static float[] DEFAULT_FACTORS = new float[] { 0.50f, 0.75f, 0.95f, 1.00f };

	private float[] m_factors;
	private float m_full;
	private int m_count;
	private int m_max;

	/// <summary>
	/// Expects six comma-separated values: four factors, then full, then count; a null or empty
	/// string gives the defaults.
	/// </summary>
	public RubyFactorsData(string s)
	{
		m_factors = new float[MAX_RUBIES];
		Parse(s);
	}

	public float factor1
	{
		get { return m_factors[0]; }
	}

	public float factor2
	{
		get { return m_factors[1]; }
	}

	public float factor3
	{
		get { return m_factors[2]; }
	}

	public float factor4
	{
		get { return m_factors[3]; }
	}

	public float full
	{
		get { return m_full; }
	}

	public int count
	{
		get { return m_count; }
	}

	public int max
	{
		get { return m_max; }
	}

	private void Parse(string s)
	{
		if(s == null || s == string.Empty)
		{
			SetDefault();
			return;
		}

		try
		{
			string[] split = s.Split(',');
			if(split.Length != 6)
				throw new ArgumentException("wrong data: " + s);

			for(int i = 0; i < MAX_RUBIES; i++)
			{
				m_factors[i] = float.Parse(split[i]);
				// max counts the positive factors, e.g. "0.5,0.8,0,0,1.2,30" gives max 2, full 1.2
				// and count 30.
				if(m_factors[i] > 0)
					m_max++;
			}

			m_full = float.Parse(split[4]);
			m_count = int.Parse(split[5]);
		}
		catch(Exception e)
		{
			// Any parse failure, including a wrong number of values, replaces everything parsed so
			// far with the defaults, which also sets max to four.
			SetDefault();
			Debug.LogException(e);
		}
	}

	private void SetDefault()
	{
		for(int i = 0; i < MAX_RUBIES; i++)
			m_factors[i] = DEFAULT_FACTORS[i];

		m_full = DEFAULT_FULL;
		m_count = DEFAULT_COUNT;
		m_max = MAX_RUBIES;
	}

	public override string ToString()
	{
		return string.Format ("[StarsFactorData: m_factor1={0}, m_factor2={1}, m_factor3={2}, m_factor4={3}, m_full={4}, m_count={5}, m_max={6}]",
			m_factors[0], m_factors[1], m_factors[2], m_factors[3], m_full, m_count, m_max);
	}
}

/**
 * Extract the ruby range information of each level in the play list to
 * calculate the max rubies of a particular level.
 */
public class RubyMaxLoader
{
	public const int MAX_RUBIES = 4;

	private IDictionary<int,int> m_table; // level:countOfRange
	private bool m_isLoaded;

	public RubyMaxLoader()
	{
		m_table = new Dictionary<int,int>();
	}

	public int GetMaxRubies(int level)
	{
		return m_table.ContainsKey(level) ? m_table[level] : -1;
	}

	public void Clear()
	{
		m_table.Clear();
		m_isLoaded = false;
	}

	public void Execute(bool isInnerVersion)
	{
		if(m_isLoaded)
			return;

		// true reads the built-in asset, false the user local file.
		BoardDataFile source = (isInnerVersion) ?
			new BoardDataAsset(GameType.Shapes, GameKind.Survival) :
			new BoardDataFile(GameType.Shapes, GameKind.Survival);

		string pattern = "ruby=";
		string fullProperty = "rubyFull=";
		IList<string> playList = LoadPlayList(source);

		// Level numbers are 1-based positions in the play list, so a level's number depends on
		// where it sits in that list.
		for (int i = 0; i < playList.Count; i++)
		{
			string levelData = source.LoadLevelDataRaw(playList[i]);
			// Only levels with a positive rubyFull value get an entry; for the others GetMaxRubies
			// returns -1.
			if(levelData != null && ValidateRubyFull(levelData, fullProperty))
			{
				Parse(i + 1, levelData, pattern, playList[i]);
			}
		}

		m_isLoaded = true;
	}

	private IList<string> LoadPlayList(BoardDataFile bdf)
	{
		string content = bdf.LoadPlayList();
		IList<string> list = new List<string>(500);

		if(content == null)
			return list;

		string[] lines = content.Split('\n');
		char[] chars = new char[] { '\r' };

		foreach(string line in lines)
		{
			if(line.Length > 0)
			{
				string item = line.Trim(chars);
				// A slash at index 3 or later drops everything up to and including it, e.g.
				// "abc/level1" becomes "level1"; an earlier slash is kept.
				int index = line.IndexOf("/");
				if(index > 2)
					item = item.Substring(index + 1);
	
				if(item.Length > 0)
					list.Add(item);
			}
		}

		return list;
	}

	/**
	 * Check if the level data has a positive full value.
	 */
	private bool ValidateRubyFull(string levelData, string pattern)
	{
		bool isFull = false;
		int index = levelData.IndexOf(pattern);
		if(index >= 0)
		{
			// The property is read only when a newline follows it, so a property on a final line
			// without one counts as absent.
			int nextBreakLine = levelData.IndexOf("\n", index + pattern.Length);
			if(nextBreakLine >= 0)
			{
				string line  = levelData.Substring(index, nextBreakLine - index).TrimEnd();
				string[] data = System.Text.RegularExpressions.Regex.Split(line, "=");
				float full;
				if(data.Length == 2 && (float.TryParse(data[1], out full)) && full > 0)
					isFull = true;
			}
		}
		return isFull;
	}

	private void Parse(int levelNum, string levelData, string pattern, string fullLevelName)
	{
		int countRange = 0;
		int index = levelData.IndexOf(pattern);
		if(index >= 0)
		{
			int nextBreakLine = levelData.IndexOf("\n", index + pattern.Length);
			if(nextBreakLine >= 0)
			{
				string line  = levelData.Substring(index, nextBreakLine - index).TrimEnd();
				string[] data = System.Text.RegularExpressions.Regex.Split(line, "=");
				if(data.Length == 2)
				{
					string[] range = System.Text.RegularExpressions.Regex.Split(data[1], "/");
					// Counts the positive values among the first four slash-separated parts, e.g.
					// "ruby=100/200/0/300" gives 3; "ruby=" never matches "rubyFull=" because '='
					// must follow "ruby".
					for (int i = 0; i < range.Length && i < MAX_RUBIES; i++)
					{
						float value;
						if(float.TryParse(range[i], out value) && value > 0)
						{
							countRange++;
						}
					}

					m_table[levelNum] = countRange;
				}
			}
		}
	}
}
