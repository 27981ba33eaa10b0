using System.Collections.Generic;

/// <summary>
/// The server copy of the whole save, kept in one Parse "Backup" row per user id and network through DBParseBackup.
/// The row is read once when this object is made; until the read has finished, saves are ignored by DBParseBackup.
/// </summary>
public class ServerBackup
{
    private string m_userId;
    private string m_network;
    private DBParseBackup m_dbBackup;
    private IDictionary<string, object> m_dict;
    private volatile bool m_isLoaded;

    public ServerBackup(string userId, string network)
    {
        m_userId = userId;
        m_network = network;
        m_dbBackup = new DBParseBackup();
        m_dbBackup.Load(this);
    }

    public string userId
    {
        get
        {
            return m_userId;
        }
    }

    public string network
    {
        get
        {
            return m_network;
        }
    }

    /// <summary>
    /// True once the server row has been read, whether or not a row was found.
    /// </summary>
    public bool isLoaded
    {
        get
        {
            return m_isLoaded;
        }
    }

    /// <summary>
    /// The saved dictionary read from the server; null when there was no row or no data in it.
    /// </summary>
    public IDictionary<string, object> dict
    {
        get
        {
            return m_dict;
        }
    }

    /// <summary>
    /// Called by DBParseBackup on a Parse worker thread. The dictionary is stored before the flag is raised, so a
    /// reader on the main thread that sees isLoaded also sees the dictionary.
    /// </summary>
    public void SetDict(IDictionary<string, object> dict)
    {
        m_dict = dict;
        m_isLoaded = true;
    }

    public void Save(IDictionary<string, object> dict)
    {
        m_dbBackup.Save(m_userId, m_network, dict);
    }
}
