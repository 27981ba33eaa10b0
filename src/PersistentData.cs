using System.Collections.Generic;

/// <summary>
/// One saved dictionary (lives, level scores, rubies, gifts, boosters, a game in progress) as it goes to and comes
/// from Backup.
/// </summary>
public class PersistentData
{
    private IDictionary<string, object> m_dict;

    public PersistentData(IDictionary<string, object> dict)
    {
        m_dict = dict;
    }

    public IDictionary<string, object> dict
    {
        get
        {
            return m_dict;
        }
    }
}
