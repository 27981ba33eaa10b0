/*
 * Ordered list of MonsterParam entries, written one per line by GetString and rebuilt by Parse.
 * The text ends with a newline after every entry.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

public class MonsterQueue
{
    IList<MonsterParam> m_queue;

	
	public MonsterQueue()
	{
	    m_queue = new List<MonsterParam>();
	}
	
	public void Clear()
	{
        m_queue.Clear();
	}
	public void Add(MonsterParam param)
	{
        m_queue.Add(param);
	}
    /// <summary>
    /// If anchorParam is not in the list, IndexOf gives -1. Inserting before then throws
    /// ArgumentOutOfRangeException, and inserting after puts param first.
    /// </summary>
    public void Add(MonsterParam param, MonsterParam anchorParam, bool before)
    {
        int index = m_queue.IndexOf(anchorParam);
        m_queue.Insert(before ? index : index + 1, param);
    }
    public void Remove(MonsterParam param)
    {
        m_queue.Remove(param);
    }

    public MonsterParam this[int index]
    {
        get { return m_queue[index]; }
    }
    public int Count { get { return m_queue.Count; } }
    /// <summary>
    /// Sums the count of every entry, for example entries with counts 3 and 2 give 5.
    /// </summary>
    public int GetTotalMonstersCount()
    {
        int totalCount = 0;
        foreach (var mp in m_queue)
        {
            totalCount += mp.count;
        }
        return totalCount;
    }
    public override string ToString()
    {
        return string.Format("[MonsterQueue: Count={0}, queue={1}]", Count, m_queue);
    }

    public string GetString()
    {
        StringBuilder sb = new StringBuilder();
        foreach(var p in m_queue)
        {
            sb.Append(p.GetString()).Append("\n");
        }
        return sb.ToString();
    }

    public void Parse(string s)
    {
        // Null or empty input leaves the current queue untouched; any other input replaces it.
        if (s == null || s.Length == 0) return;

        var paramStrings = Regex.Split(s, "\n");
        Clear();
        foreach (var ps in paramStrings)
        {
            var trimmed = ps.Trim();
            if (trimmed.Length == 0) continue;
            // A line reading "end" stops parsing, and any later lines are ignored.
            if (trimmed == "end") break;

            m_queue.Add( MonsterParam.FromString(trimmed) );
        }

        // If no entry was read, for example only blank lines or "end" first, one default
        // ColorMonster1 is added so the queue is not empty.
        if (m_queue.Count == 0) m_queue.Add(new MonsterParam(ArtefactType.ColorMonster1));
    }
	
}
