/*
 * Keeps an ordered map from checkpoint names to level full names and stores it through a
 * BoardDataFile as one "checkpoint/level" row per line. Init clears all state and parses the
 * stored text. When asked, it also adds any missing checkpoints with empty levels. Level numbers
 * are 1-based positions in the key list. Clear, Delete, Set and Insert change the values, rebuild
 * the set of used level names and save at once.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class MapPlayList
{
    /// <summary>
    /// Key order gives level numbers: key i, counting from 0, is level i + 1.
    /// </summary>
    private IList<string> m_playListKeys = null;
    private IDictionary<string, string> m_playList = null;
    /// <summary>
    /// Non-empty level names currently held by some checkpoint, kept for fast lookups.
    /// </summary>
    private HashSet<string> m_playListValuesSet = null;
    /// <summary>
    /// Filled only by Parse, so it numbers levels by their row in the loaded text and later edits
    /// do not change it.
    /// </summary>
    private IDictionary<string, int> m_mapLevelNameToLevelNum;

    public MapPlayList()
    {
        m_playList = new Dictionary<string, string>();
        m_playListKeys = new List<string>();
        m_playListValuesSet = new HashSet<string>();
        m_mapLevelNameToLevelNum = new Dictionary<string, int>();
    }

    public void Init( BoardDataFile bdf, IList<string> allCheckPointNames, bool update )
    {
        m_playList.Clear();
        m_playListKeys.Clear();
        m_playListValuesSet.Clear();
        m_mapLevelNameToLevelNum.Clear();

        Load( bdf );
        if( update ){
            UpdateFromCheckPoints( bdf, allCheckPointNames );
        }
    }

    public bool CheckPointExists( string checkPointName )
    {
        return m_playList.ContainsKey( checkPointName );
    }

    public bool LevelExists( string fullLevelName )
    {
        return m_playListValuesSet.Contains( fullLevelName );
    }
    
    public string GetLevelFullName( string checkPointName )
    {
        string name = null;
        if( checkPointName != null ){
            m_playList.TryGetValue( checkPointName, out name );
        }
        return name;
    }

    public int GetLevelNumForLevelName( string levelFullName ){
        int res = 0;
        // Null, empty or unknown names give 0, which no level uses.
        if( levelFullName != null && levelFullName.Length > 0 ){
            m_mapLevelNameToLevelNum.TryGetValue( levelFullName, out res );
        }
        return res;
    }

    public int GetLevelNum( string checkPointName )
    {
        return GetLevelNumForLevelName( GetLevelFullName( checkPointName ) );
    }
    
    /// <summary>
    /// For example, with keys [a, b, c], level 3 gives c, while level 4 or 0 gives null.
    /// </summary>
    public string GetCheckPointName( int levelNum )
    {
        if( levelNum > 0 && levelNum <= m_playListKeys.Count ){
            return m_playListKeys[levelNum-1];
        }        
        return null;
    }
    
    public string GetLevelFullName( int levelNum ){
        return GetLevelFullName( GetCheckPointName( levelNum ) );
    }
    
    public bool IsAfterLast( int levelNum ){
        return levelNum > m_playListKeys.Count;
    }

    private void UpdateFromCheckPoints( BoardDataFile bdf, IList<string> allCheckPointNames )
    {
        if( allCheckPointNames != null ){
            bool wasUpdated = false;
            foreach( string s in allCheckPointNames ){
                // New checkpoints get an empty level; existing ones keep theirs.
                if( !m_playList.ContainsKey(s) ){
                    m_playList[s] = string.Empty;
                    m_playListKeys.Add(s);
                    wasUpdated = true;
                }
            }

            // The text is sorted and saved only when a checkpoint was added. The cast holds
            // because the constructor creates a List.
            if( wasUpdated ){
                ((List<string>)m_playListKeys).Sort( new CheckPointComparer() );                
                Save( bdf );
            }
        }
    }
    
    private void Save( BoardDataFile bdf ){
        bdf.SavePlayList( GetString() );
    }
    
    private void Load( BoardDataFile bdf ){
        Parse( bdf.LoadPlayList() );
    }
    
    private string GetString(){
        StringBuilder sb =  new StringBuilder();
        foreach( string key in m_playListKeys ){
            sb.Append( key ).Append( "/" ).Append( m_playList[key] ).Append( "\n" );     
        }       
        return sb.ToString();
    }
    
    private void Parse( string text ){
        if( text == null ){
            return;
        }

        string[] rows = text.Split( new char[]{'\n'} );
        char[] trimChars = new char[]{ '\r' };

        int levelNum = 0;
        
        foreach( string row in rows ){
            if( row.Length > 0 ){
                // Splits at the first slash, so the level part may itself hold slashes:
                // "point_1/SS/lvl\r" gives key "point_1" and name "SS/lvl". Rows with no slash are
                // skipped and take no number.
                int lenght = row.IndexOf( "/" );
                if( lenght >= 0 ){
                    string key = row.Substring( 0, lenght );
                    string name = row.Substring( lenght + 1 ).Trim( trimChars );
                    m_playListKeys.Add( key );
                    // Dictionary.Add throws if a checkpoint appears on two rows.
                    m_playList.Add( key, name );
                    m_playListValuesSet.Add( name );
                    m_mapLevelNameToLevelNum[name] = (++levelNum);
                }
            }
        }
    }

    public bool Clear( BoardDataFile bdf, string checkPointName, string fullLevelName )
    {
        bool isWasChanged = false;
        // Clears only when the checkpoint holds exactly this level. The checkpoint keeps its place
        // with an empty value.
        if( fullLevelName != null && fullLevelName.Length > 0 && (m_playList.ContainsKey(checkPointName) && m_playList[checkPointName].Length > 0 && m_playList[checkPointName] == fullLevelName) ){
            m_playList[checkPointName] = string.Empty;            
            UpdateValues();
            Save( bdf );
            isWasChanged = true;
        }
        return isWasChanged;
    }

    public bool Delete( BoardDataFile bdf, string checkPointName, string fullLevelName )
    {
        bool isWasChanged = false;
        
        // Shifts every later level back one checkpoint and blanks the last one. Only a listed
        // checkpoint that holds this level is deleted.
        if( fullLevelName != null && fullLevelName.Length > 0 && ( m_playListKeys.Contains(checkPointName) && m_playList[checkPointName] == fullLevelName ) ){
            // For example, with a:x, b:y, c:z, deleting y at b gives a:x, b:z, c:empty.
            for( int i = m_playListKeys.IndexOf(checkPointName); i < m_playListKeys.Count; i++ ){
                if( i+1 < m_playListKeys.Count ){
                    m_playList[ m_playListKeys[i] ] = m_playList[ m_playListKeys[i+1] ];
                }
                else {
                    m_playList[ m_playListKeys[i] ] = string.Empty;
                }
            }
         
            UpdateValues();
            Save( bdf );
            isWasChanged = true;
        }
        
        return isWasChanged;
    }

    public bool Set( BoardDataFile bdf, string checkPointName, string fullLevelName )
    {
        bool isWasChanged = false;
        
        // Nothing happens when the checkpoint already holds this level. Otherwise the level is
        // first blanked wherever else it sits, so only one checkpoint holds it.
        if( fullLevelName != null && fullLevelName.Length > 0 && ( !m_playList.ContainsKey(checkPointName) || m_playList[checkPointName] != fullLevelName ) ){
            if( m_playListValuesSet.Contains( fullLevelName ) ){
                Remove( fullLevelName );
            }
            m_playList[ checkPointName ] = fullLevelName;
            UpdateValues();
            Save( bdf );
            isWasChanged = true;
        }
        
        return isWasChanged;
    }

    public bool Insert( BoardDataFile bdf, string checkPointName, string fullLevelName )
    {
        bool isWasChanged = false;
        
        // Needs a checkpoint that holds a different, non-empty level.
        if( fullLevelName != null && fullLevelName.Length > 0 && 
           (m_playList.ContainsKey(checkPointName) && m_playList[checkPointName].Length > 0 && m_playList[checkPointName] != fullLevelName) ){
            if( m_playListValuesSet.Contains( fullLevelName ) ){
                Remove( fullLevelName );
            }
            string name = fullLevelName;
            // Pushes levels one checkpoint on until an empty slot takes the shift. For example,
            // a:x, b:y, c:empty with w inserted at a gives a:w, b:x, c:y. With no empty slot after
            // the insertion point, the last level falls off the list.
            for( int i = m_playListKeys.IndexOf(checkPointName); i < m_playListKeys.Count; i++ ){
                string savedName = m_playList[m_playListKeys[i]];
                m_playList[m_playListKeys[i]] = name;
                name = savedName;
                if( name.Length == 0 )
                    break;
            }
            UpdateValues();
            Save( bdf );
            isWasChanged = true;
        }
        
        return isWasChanged;
    }

    private void UpdateValues()
    {
        // Rebuilt from scratch after each edit, leaving out empty values.
        m_playListValuesSet.Clear();
        foreach( KeyValuePair<string, string> pair in m_playList ){
            if( pair.Value.Length > 0 ){
                m_playListValuesSet.Add( pair.Value );
            }
        }
    }

    private void Remove( string fullLevelName )
    {
        // Blanks every checkpoint holding the name; the keys themselves stay.
        if( fullLevelName.Length > 0 ){
            foreach( string key in m_playListKeys ){
                if( m_playList[key] == fullLevelName ){
                    m_playList[key] = string.Empty;
                }
            }
        }
    }

    

}
