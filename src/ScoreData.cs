/*
 * Read-only record of a social id, the last level reached and a total star count, all set by the
 * constructor, with a ToString that prints the three for logging.
 */
using System;

public class ScoreData
{
    private string m_socialId;
    private int m_lastLevel;
    private int m_totalStars;

    public ScoreData(string socialId, int lastLevel, int totalStars)
    {
        m_socialId = socialId;
        m_lastLevel = lastLevel;
        m_totalStars = totalStars;
    }

    public string socialId
    {
        get
        {
            return m_socialId;
        }
    }

    public int lastLevel
    {
        get
        {
            return m_lastLevel;
        }
    }

    public int totalStars
    {
        get
        {
            return m_totalStars;
        }
    }

    public override string ToString()
    {
        return String.Format("[ScoreData: socialId={0}, lastLevel={1}, totalStars={2}]", m_socialId, m_lastLevel, m_totalStars);
    }
}
