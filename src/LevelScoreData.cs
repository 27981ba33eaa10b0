/*
 * Read-only pair of a social id and a score, both fixed by the constructor and exposed through
 * getters, with a ToString that formats them for logs.
 */
using System;

public class LevelScoreData
{
    private string m_socialId;
    private int m_level;
    private int m_score;

    public LevelScoreData(string socialId, int score)
    {
        m_socialId = socialId;
        m_score = score;
    }

    public string socialId
    {
        get
        {
            return m_socialId;
        }
    }

    public int score
    {
        get
        {
            return m_score;
        }
    }

    public override string ToString()
    {
        return String.Format("[ScoreData: socialId={0}, score={1}]", m_socialId, m_score);
    }
}
