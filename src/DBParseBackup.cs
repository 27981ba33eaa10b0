/*
 * Stores one dictionary of backup data per user id and network in a Parse "Backup" row, and reads
 * it back into a ServerBackup. Save does nothing until a Load has succeeded; after that, the row
 * found or created is cached and updated in place by later saves.
 */
using System;
using System.Collections.Generic;

using Parse;


public class DBParseBackup
{
    private ParseObject m_backupObject;
    /// <summary>
    /// Set only in Load's success branch, whether or not a row was found; a cancelled or failed
    /// Load keeps saving disabled.
    /// </summary>
    private bool m_isLoaded;

    public const string CLASS_NAME = "Backup";
    public const string NET = "net";
    public const string USER_ID = "uid";
    public const string DATA = "d";

    public DBParseBackup()
    {
    }

    public void Save(string uid, string net, IDictionary<string, object> dict)
    {
        if (!m_isLoaded)
        {
            return;
        }

        // No row was found, so the first save creates one with these ids; later calls reuse it and
        // change only the data field.
        if (m_backupObject == null)
        {
            m_backupObject = new ParseObject(CLASS_NAME);
            m_backupObject[USER_ID] = uid;
            m_backupObject[NET] = net;
        }

        m_backupObject[DATA] = dict;

        m_backupObject.SaveAsync().ContinueWith(t =>
        {
            if (t.IsCanceled)
            {
                UnityEngine.Debug.Log("DBParseBackup.Save cancel");
            }
            else if (t.IsFaulted)
            {
                var e = t.Exception;
                UnityEngine.Debug.LogError("DBParseBackup.Save " + e);
            }
            else
            {
                UnityEngine.Debug.Log("DBParseBackup.Save SUCCESS");
            }
        });
    }

    public void Load(ServerBackup serverBackup)
    {
        ParseQuery<ParseObject> query = ParseObject.GetQuery(CLASS_NAME).WhereEqualTo(USER_ID, serverBackup.userId).WhereEqualTo(NET, serverBackup.network);
        query.FirstOrDefaultAsync().ContinueWith(t =>
        {
            if (t.IsCanceled)
            {
                UnityEngine.Debug.Log("DBParseBackup.Load cancel");
            }
            else if (t.IsFaulted)
            {
                var e = t.Exception;
                UnityEngine.Debug.LogError("DBParseBackup.Load " + e);
            }
            else
            {
                UnityEngine.Debug.Log("DBParseBackup.Load SUCCESS");

                m_isLoaded = true;

                ParseObject backupObject = t.Result;
                if (backupObject != null)
                {
                    m_backupObject = backupObject;

                    IDictionary<string, object> dict = null;
                    m_backupObject.TryGetValue(DATA, out dict);

                    // SetDict receives whatever TryGetValue left in dict.
                    serverBackup.SetDict(dict);
                }
                else
                {
                    // A missing row still calls SetDict, with null, so the caller hears back
                    // either way.
                    m_backupObject = null;
                    serverBackup.SetDict(null);
                }
            }
        });
    }
}
