/*
 * Maps levels to life regrowth intervals read from key=value text lines, and returns in seconds
 * the value listed for the highest level not above the one asked.
 */
using System.Collections.Generic;

/// <summary>
/// Таблица интервалов увеличения жизни по уровнями
/// </summary>
public class LifeGrowIntervalTable {
    private const int DEFAULT_INTERVAL_SEC = 5*60; // 5 мин
    private IDictionary<int, int> m_table;

    public LifeGrowIntervalTable() {
        m_table = new SortedDictionary<int, int>();
    }

    /// <summary>
    /// Keys are sorted ascending, so the loop keeps the value of the last key not above level; with
    /// 1=5 and 10=15, level 12 gives 15 minutes, or 900 s, while level 0 or a stored 0 falls back
    /// to 300 s.
    /// </summary>
    public int GetIntervalSec(int level) {
        int interval = 0;
        foreach (KeyValuePair<int, int> pair in m_table) {
            if(pair.Key <= level) {
                interval = pair.Value;
            } else {
                break;
            }
        }
        if (interval == 0) {
            interval = DEFAULT_INTERVAL_SEC;
        } else {
            interval *= 60; // minutes to seconds value
        }
        return interval;
    }

    public void Load() {
        m_table.Clear();

        var dataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
        string table = dataFile.LoadLifeByLevelMin();
        if (table != null) {
            string[] lines = table.Split('\n');
            foreach (string line in lines) {
                string[] keyVal = line.Split('=');
                if (keyVal.Length > 1) {
                    m_table.Add(int.Parse(keyVal[0].Trim()), int.Parse(keyVal[1].Trim()));
                }
            }
        }
    }
}
