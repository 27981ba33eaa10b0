using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// The parameters of one level: colours, balls added per turn, chain length, moves, the targets
/// of each kind, figure difficulty, ruby thresholds, the monster queue and the chest weights.
/// Kept in the level file as key=value lines; the monster queue as one "monster=key/count/length"
/// line per entry (MonsterParam text), each chest as "chest=InventoryType/weight".
/// </summary>
public class BoardDataParams
{
	public const int PLAYER_TARGETS = 8;
	public const int RUBY_FACTORS = 4;

	public int numColors = 5;
	public int numAddNew = 3;
	public int chainLength = 5;
	public int playerMoves = 30;
	public int playerCommonTarget = 10;
	// Survival: balls to collect of each colour, index 0 = colour 1.
	public int[] playerTargets = new int[PLAYER_TARGETS];
	public int plates;
	public int figures;
	public int difficulty;
	// rubyFull 0 means the level sets no ruby thresholds and the per-level table is used.
	public float rubyFull;
	public float[] rubyFactors = new float[RUBY_FACTORS];

	private MonsterQueue m_monsterQueue;
	private IList<string> m_chestKeys;
	private IDictionary<string, BoardParam> m_params;

	public BoardDataParams()
	{
		m_monsterQueue = new MonsterQueue();
		m_monsterQueue.Add(new MonsterParam(ArtefactType.ColorMonster1));
		m_chestKeys = new List<string>();
		m_params = new Dictionary<string, BoardParam>();
	}

	public MonsterQueue monsterQueue
	{
		get { return m_monsterQueue; }
	}

	public IEnumerable<string> chestKeys
	{
		get { return m_chestKeys; }
	}

	/// <summary>
	/// Null for a key the level does not have.
	/// </summary>
	public BoardParam GetParam(string key)
	{
		BoardParam param = null;
		m_params.TryGetValue(key, out param);
		return param;
	}

	public string GetString()
	{
		StringBuilder sb = new StringBuilder();
		AppendLine(sb, "numColors", numColors.ToString());
		AppendLine(sb, "numAddNew", numAddNew.ToString());
		AppendLine(sb, "chainLength", chainLength.ToString());
		AppendLine(sb, "playerMoves", playerMoves.ToString());
		AppendLine(sb, "playerCommonTarget", playerCommonTarget.ToString());
		string[] targets = new string[playerTargets.Length];
		for (int i = 0; i < targets.Length; i++)
			targets[i] = playerTargets[i].ToString();
		AppendLine(sb, "playerTargets", string.Join("/", targets));
		AppendLine(sb, "plates", plates.ToString());
		AppendLine(sb, "figures", figures.ToString());
		AppendLine(sb, "difficulty", difficulty.ToString());
		string[] factors = new string[rubyFactors.Length];
		for (int i = 0; i < factors.Length; i++)
			factors[i] = FloatToString(rubyFactors[i]);
		// LevelsRubySystem scans the raw text for these two lines.
		AppendLine(sb, "ruby", string.Join("/", factors));
		AppendLine(sb, "rubyFull", FloatToString(rubyFull));
		for (int i = 0; i < m_monsterQueue.Count; i++)
			AppendLine(sb, "monster", m_monsterQueue[i].GetString());
		foreach (string key in m_chestKeys)
			AppendLine(sb, "chest", key + "/" + FloatToString(m_params[key].chestProbability));
		return sb.ToString();
	}

	/// <summary>
	/// Reads the keys above from the level text; other keys are left to BoardData. A text with no
	/// monster line keeps the queue as it was.
	/// </summary>
	public void FromString(string text)
	{
		StringBuilder monsters = new StringBuilder();
		foreach (string line in text.Split('\n'))
		{
			int index = line.IndexOf('=');
			if (index < 0)
				continue;
			string value = line.Substring(index + 1).Trim();
			switch (line.Substring(0, index).Trim())
			{
			case "numColors": numColors = int.Parse(value); break;
			case "numAddNew": numAddNew = int.Parse(value); break;
			case "chainLength": chainLength = int.Parse(value); break;
			case "playerMoves": playerMoves = int.Parse(value); break;
			case "playerCommonTarget": playerCommonTarget = int.Parse(value); break;
			case "plates": plates = int.Parse(value); break;
			case "figures": figures = int.Parse(value); break;
			case "difficulty": difficulty = int.Parse(value); break;
			case "rubyFull": rubyFull = ParseFloat(value); break;
			case "playerTargets":
				string[] targets = value.Split('/');
				playerTargets = new int[System.Math.Max(PLAYER_TARGETS, targets.Length)];
				for (int i = 0; i < targets.Length; i++)
					playerTargets[i] = int.Parse(targets[i]);
				break;
			case "ruby":
				string[] factors = value.Split('/');
				rubyFactors = new float[System.Math.Max(RUBY_FACTORS, factors.Length)];
				for (int i = 0; i < factors.Length; i++)
					rubyFactors[i] = ParseFloat(factors[i]);
				break;
			case "monster":
				monsters.Append(value).Append("\n");
				break;
			case "chest":
				string[] chest = value.Split('/');
				SetChest(chest[0], ParseFloat(chest[1]));
				break;
			}
		}
		m_monsterQueue.Parse(monsters.ToString());
	}

	private void SetChest(string key, float probability)
	{
		// A key that names no booster is a chest that gives nothing.
		InventoryType? type = null;
		if (System.Enum.IsDefined(typeof(InventoryType), key))
			type = Helper.ToEnum<InventoryType>(key);
		if (!m_params.ContainsKey(key))
			m_chestKeys.Add(key);
		m_params[key] = new BoardParam(type, probability);
	}

	private static void AppendLine(StringBuilder sb, string key, string value)
	{
		sb.Append(key).Append("=").Append(value).Append("\n");
	}

	private static string FloatToString(float value)
	{
		return value.ToString("R", CultureInfo.InvariantCulture);
	}

	private static float ParseFloat(string value)
	{
		return float.Parse(value, CultureInfo.InvariantCulture);
	}
}
