/*
 * Holds one level's best score and ruby count, plus a flag marking the record as not yet
 * social-saved, and converts the record to and from a short-keyed dictionary for storage.
 * UpdateScoreStars only ever raises the values. Any raise while the score is positive sets the
 * flag again, and it stays set until SocialSaved clears it.
 */
using System.Collections.Generic;

public class LevelScore
{
    private int m_score;
    private int m_rubies;
    private int m_levelNum;
    private bool m_isSocialNotSaved;

    public LevelScore(int levelNum, int score, int rubies, bool isSocialNotSaved)
    {    
        m_levelNum = levelNum;  
        m_score = score;
        m_rubies = rubies;
        m_isSocialNotSaved = isSocialNotSaved;
    }

    public bool UpdateScoreStars(int score, int rubies)
    {
        // Score and rubies are compared independently: passing (50, 3) to a record holding (100,
        // 1) keeps score 100, raises rubies to 3 and returns true.
        bool isChanged = false;
        if (score > m_score)
        {
            m_score = score;
            isChanged = true;
        }
        if (rubies > m_rubies)
        {
            m_rubies = rubies;
            isChanged = true;
        }
        if (isChanged && m_score > 0)
        {
            SocialNotSaved();
        }
        return isChanged;
    }

    public int levelNum
    {
        get 
        {
            return m_levelNum; 
        }
    }

    public int score
    {
        get 
        {
            return m_score; 
        }
    }

    public int rubies
    {
        get
        {
            return m_rubies;
        }
    }

    public bool isSocialNotSaved
    {
        get 
        {
            return m_isSocialNotSaved;
        }
    }

    public void SocialSaved()
    {
        m_isSocialNotSaved = false;
    }

    public void SocialNotSaved()
    {
        m_isSocialNotSaved = true;
    }

    public IDictionary<string, object> ToDict()
    {
        IDictionary<string, object> dict = new Dictionary<string, object>();
        dict["n"] = m_levelNum;
        dict["sc"] = m_score;
        dict["st"] = m_rubies;
        // The "x" key is written only when the flag is set, and FromDict treats its presence as
        // true whatever value it holds.
        if (m_isSocialNotSaved)
        {
            dict["x"] = 1;
        }
        return dict;
    }

    public static LevelScore FromDict(IDictionary<string, object> dict)
    {

        if (dict == null)
        {
            return null;
        }
        string level = dict.ContainsKey("l") ? dict["l"].ToString() : string.Empty;        
        int score = dict.ContainsKey("sc") ? Helper.ToInt(dict["sc"]) : 0;
        int rubies = dict.ContainsKey("st") ? Helper.ToInt(dict["st"]) : 0;
        int levelNum = dict.ContainsKey("n") ? Helper.ToInt(dict["n"]) : 0;
        bool isSocialNotSaved = dict.ContainsKey("x");
        // A record that has a level name under "l" but no number is resolved to a number through
        // the map model. Other missing keys default to zero.
        if (levelNum == 0 && level.Length > 0)
        {
            levelNum = CommonSpace.instance.mapModel.GetLevelNumForLevelName(level);
        }
        return new LevelScore(levelNum, score, rubies, isSocialNotSaved);
    }

    public override string ToString()
    {
        return string.Format("[LevelScore: m_levelNum={0}, m_score={1}, m_rubies={2}]", m_levelNum, m_score, m_rubies);
    }    
}
