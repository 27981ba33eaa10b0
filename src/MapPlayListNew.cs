/*
 * Keeps the level playlist as an ordered list of main level names, each with an optional chain of
 * substitute names. Level numbers map onto a checkpoint list that repeats in cycles: level n uses
 * checkpoint (n-1) mod count in cycle (n-1)/count + 1, and GetLevelNum turns a cycle and
 * checkpoint back into n. The text is read in Init and written back through the BoardDataFile
 * after each edit. Each line holds one main level followed by its substitutes, joined with '>'.
 * Every edit changes the list or the chains, then UpdateValues rebuilds the name-to-number map
 * before Save.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class MapPlayListNew
{
    /// <summary>
    /// Main level names in order; a level's number is its index + 1.
    /// </summary>
    private IList<string> m_playList = null;
    private IList<string> m_checkPointList = null;
    /// <summary>
    /// Main and substitute names alike map to the number of the main level they belong to.
    /// </summary>
    private IDictionary<string, int> m_mapLevelNameToLevelNum = null;        
    /// <summary>
    /// Links each name to the next substitute in its chain; a chain's head is a main entry.
    /// </summary>
    private IDictionary<string, string> m_mapLevelNameSubstitutions = null;
    private IDictionary<string, int> m_mapCheckPointNameToIndex = null;

    public MapPlayListNew()
    {
        m_playList = new List<string>();
        m_mapLevelNameSubstitutions = new Dictionary<string, string>();
        m_mapLevelNameToLevelNum = new Dictionary<string, int>();
        m_mapCheckPointNameToIndex = new Dictionary<string, int>();
    }

    public void Init( BoardDataFile bdf, IList<string> checkPointNames, IDictionary<string, int> mapCheckPointNameToIndex )
    {
        m_playList.Clear();        
        m_mapLevelNameSubstitutions.Clear();
        m_mapLevelNameToLevelNum.Clear();

        // Both are stored by reference, not copied. GetLevelNum reads positions from the
        // dictionary and GetCheckPointName reads the list, so the two must agree.
        m_checkPointList = checkPointNames;
        m_mapCheckPointNameToIndex = mapCheckPointNameToIndex;

        Load( bdf );
    }

    public bool LevelExists( int levelNum ){
        return levelNum > 0 && levelNum <= m_playList.Count;
    }

    public bool LevelExists( string fullLevelName )
    {
        return m_mapLevelNameToLevelNum.ContainsKey( fullLevelName );
    }
    
    public string GetLevelFullName( int cycle, string checkPointName, int index )
    {
        string name = null;
        int levelNum = GetLevelNum( cycle, checkPointName, true );
        if( levelNum > 0 ){            
            name = m_playList[levelNum-1];
            // Index 0 is the main level, and index n follows n links. With chain A>B>C, index 2
            // gives C, but index 3 gives null because the chain ends with one step left. A
            // negative index acts like 0.
            if( index > 0 ){
                bool validIndex = false;
                while( index > 0 && m_mapLevelNameSubstitutions.ContainsKey( name ) ){
                    index--;                
                    name = m_mapLevelNameSubstitutions[name];
                    if( index == 0 ){
                        validIndex = true;
                    }
                }
                if( !validIndex ){
                    name = null;
                }
            }
        }
        return name;
    }
    
    public IList<string> GetAllLevelFullNames( int cycle, string checkPointName )
    {
        IList<string> list = null;
        
        int levelNum = GetLevelNum( cycle, checkPointName, true );
        if( levelNum > 0 ){
            list = new List<string>();            
            string name = m_playList[levelNum-1];
            list.Add( name );            
            // Main name first, then each substitute in chain order; null when the checkpoint has
            // no valid level.
            while( true ){
                if( m_mapLevelNameSubstitutions.ContainsKey( name ) ){
                    name = m_mapLevelNameSubstitutions[name];
                    list.Add( name );
                }
                else break;
            }
        }
        
        return list;
    }
    
    public int GetLevelNumForLevelName( string levelFullName )
    {
        int res = 0;
        if( levelFullName != null && levelFullName.Length > 0 ){
            m_mapLevelNameToLevelNum.TryGetValue( levelFullName, out res );
        }
        return res;
    }
    
    public int GetLevelNum( int cycle, string checkPointName, bool isValid )
    {
        int res = 0;
        if( checkPointName != null ){
            int pointIndex = -1;
            if( !m_mapCheckPointNameToIndex.TryGetValue( checkPointName, out pointIndex ) ){
                pointIndex = -1;
            }

            if( pointIndex >= 0 ){
                // For example, 5 checkpoints, cycle 2 and point index 1 give 5 * 1 + 1 = 6, so
                // level 7. With isValid false, the number is returned without the playlist range
                // check. A null or unknown checkpoint gives 0.
                int tempValidLevelNum = m_checkPointList.Count * ( cycle - 1 ) + pointIndex;
                if( !isValid || ( tempValidLevelNum < m_playList.Count && tempValidLevelNum >= 0 ) ) {
                    res = tempValidLevelNum + 1;
                }
            }
        }
        return res;
    }
    
    public string GetCheckPointName( int levelNum )
    {
        int index = levelNum - 1;                
        if( index >= 0 && m_checkPointList.Count > 0 ){
            // With 5 checkpoints, level 7 gives index 6 % 5 = 1. Level 0 or below, or an empty
            // checkpoint list, gives null.
            return m_checkPointList[index % m_checkPointList.Count];
        }

        return null;
    }

    public int GetCycle( int levelNum )
    {
        int index = levelNum - 1;
        if( index >= 0 && m_checkPointList.Count > 0 ){
            return index / m_checkPointList.Count + 1;
        }
        // Level 0 or below, or having no checkpoints, counts as cycle 1.
        return 1;
    }
    
    public int GetLastPrevCycleLevelNum( int levelNum )
    {
        int cycle = GetCycle( levelNum );
        // Returns the last level number of the previous cycle: with 5 checkpoints, level 7 gives 5
        // and level 3 gives 0.
        return m_checkPointList.Count * (cycle - 1);
    }

    public int GetCycleCount( int additionalLevelCount )
    {
        if( m_checkPointList.Count == 0 ){
            return 1;
        }

        // Rounds up: 12 levels plus 0 extra over 5 checkpoints gives 2 with remainder 2, so 3
        // cycles. An empty playlist with no extra gives 0.
        int res = (m_playList.Count + additionalLevelCount ) / m_checkPointList.Count;
        if( ( m_playList.Count + additionalLevelCount ) % m_checkPointList.Count > 0 )
        {
            res++;
        }

        return res;
    }


    public string GetLevelFullName( int levelNum, int index )
    {
        string name = null;
        // Same substitute walk as the cycle-based overload, but by level number checked against
        // the playlist length.
        if( levelNum > 0 && levelNum <= m_playList.Count ){
            name = m_playList[levelNum-1];            
            if( index > 0 ){
                bool validIndex = false;
                while( index > 0 && m_mapLevelNameSubstitutions.ContainsKey( name ) ){
                    index--;
                    name = m_mapLevelNameSubstitutions[name];
                    if( index == 0 ){
                        validIndex = true;
                    }
                }
                if( !validIndex ){
                    name = null;
                }
            }
        }
        return name;
    }

    public IList<string> GetAllLevelFullNames( int levelNum )
    {
        IList<string> list = null;
        
        if( levelNum > 0 && levelNum <= m_playList.Count ){
            list = new List<string>();
            string name = m_playList[levelNum-1];
            list.Add( name );
            while( true ){
                if( m_mapLevelNameSubstitutions.ContainsKey( name ) ){
                    name = m_mapLevelNameSubstitutions[name];
                    list.Add( name );
                }
                else break;
            }
        }
        
        return list;
    }

    public bool IsAfterLast( int levelNum, int additionalLevelCount ){
        // additionalLevelCount extends the end: 10 levels plus 2 make level 12 the last, so only
        // 13 and above are after it.
        return levelNum > m_playList.Count + additionalLevelCount;
    }
    
    private void Save( BoardDataFile bdf ){
        bdf.SavePlayList( GetString() );
    }
    
    private void Load( BoardDataFile bdf ){
        Parse( bdf.LoadPlayList() );
    }
    
    private string GetString(){
        StringBuilder sb =  new StringBuilder();
        foreach( string name in m_playList ){
            sb.Append( name );
            // Writes main A with chain A to B to C as "A>B>C", the form Parse reads back.
            for( string tempName = name; m_mapLevelNameSubstitutions.ContainsKey(tempName); tempName = m_mapLevelNameSubstitutions[tempName] ){
                string s = m_mapLevelNameSubstitutions[tempName];
                sb.Append( ">" ).Append( s );
            }
            sb.Append( "\n" );
        }       
        return sb.ToString();
    }
    
    private void Parse( string text ){
        if( text == null ){
            return;
        }

        string[] rows = text.Split( new char[]{'\n'} );
        char[] trimChars = new char[]{ '\r' };
        char[] substChars = new char[]{ '>' };
        
        int levelNum = 0;
        
        foreach( string row in rows ){
            if( row.Length > 0 ){
                // Only '\r' is stripped from the row's ends; rows left blank are skipped and take
                // no number.
                string name = row.Trim( trimChars );
                if( name.Length > 0 ){
                    string[] substitutions = name.Split( substChars );
                    if( substitutions.Length > 1 ){
                        name = substitutions[0];
                    }
                    
                    // For example, a third row "A>B>C" adds A as level 3, links A to B and B to C,
                    // and maps all three names to 3. A name already seen on an earlier row is
                    // remapped to the later number.
                    m_playList.Add( name );                    
                    m_mapLevelNameToLevelNum[name] = (++levelNum);
                    
                    for( int j = 1; j < substitutions.Length; j++ ){
                        m_mapLevelNameSubstitutions[name] = substitutions[j];
                        name = substitutions[j];
                        m_mapLevelNameToLevelNum[name] = levelNum;
                    }
                                        
                }
            }
        }
    }

    public bool Delete( BoardDataFile bdf, string fullLevelName )
    {        
        // Remove reports whether anything matched; only then is the map rebuilt and the text
        // saved.
        bool isWasChanged = Remove( fullLevelName );
        
        if( isWasChanged ){
            UpdateValues();
            Save( bdf );
        }
        
        return isWasChanged;
    }

    public bool Add( BoardDataFile bdf, string fullLevelName, string newFullLevelName )
    {        
        bool isWasChanged = false;
        
        // Adding a name to itself changes nothing and returns false.
        if( fullLevelName == newFullLevelName ) {
            return isWasChanged;
        }

        // The new name is detached from wherever it was before, as a main entry or a substitute,
        // so it appears once.
        Remove(newFullLevelName);

        // If the new name was a main entry, the Remove above also dropped its chain. A null or
        // empty anchor makes the new name the last level.
        if( fullLevelName == null || fullLevelName.Length == 0 ){
            m_playList.Add( newFullLevelName );
            isWasChanged = true;
        }
        else {            
            int index = m_playList.IndexOf( fullLevelName );
            if( index >= 0 ){
                // Walks to the end of the anchor's chain and links the new name there, so adding D
                // to A>B gives A>B>D.
                while( m_mapLevelNameSubstitutions.ContainsKey( fullLevelName ) ){
                    fullLevelName = m_mapLevelNameSubstitutions[fullLevelName];
                }
                if( fullLevelName != newFullLevelName ){
                    m_mapLevelNameSubstitutions[fullLevelName] = newFullLevelName;
                }
            }
            else {
                // An anchor that is not a main entry, such as a substitute, makes the new name the
                // last level.
                m_playList.Add( newFullLevelName );
            }
            isWasChanged = true;
        }
                
        if( isWasChanged ){
            UpdateValues();
            Save( bdf );
        }

        return isWasChanged;
    }

    public bool Set( BoardDataFile bdf, string fullLevelName, string newFullLevelName )
    {        
        bool isWasChanged = false;
        
        // Removing first can shift positions, so the anchor's index is looked up afterwards. For
        // example, with [A, B, C], Set(C, A) removes A and gives [B, A].
        if( newFullLevelName != fullLevelName ){
            Remove( newFullLevelName );
        }

        if( fullLevelName == null || fullLevelName.Length == 0 ){
            m_playList.Add( newFullLevelName );
            isWasChanged = true;
        }
        else {
            int index = m_playList.IndexOf( fullLevelName );
            if( index >= 0 ){
                m_playList[index] = newFullLevelName;
                // The replaced entry's substitutes go with it, and the new name starts with no
                // chain.
                RemoveSubstChain( fullLevelName );
            }
            else {                
                m_playList.Add( newFullLevelName );
            }
            isWasChanged = true;
        }
                
        if( isWasChanged ){
            UpdateValues();
            Save( bdf );
        }

        return isWasChanged;
    }

    public bool Insert( BoardDataFile bdf, string fullLevelName, string insertingFullLevelName )
    {        
        bool isWasChanged = false;
        
        // An empty inserting name, or inserting a name before itself, changes nothing.
        if( insertingFullLevelName == null || insertingFullLevelName.Length == 0 || fullLevelName == insertingFullLevelName ){
            return isWasChanged;
        }

        if( fullLevelName == null || fullLevelName.Length == 0 ){
            // With no anchor, Set appends the name as the last level.
            return Set( bdf, fullLevelName, insertingFullLevelName );
        }

        Remove( insertingFullLevelName );

        int index = m_playList.IndexOf( fullLevelName );
        if( index >= 0 ){            
            // The new name takes the anchor's number and later levels move up one. For example,
            // [A, B, C] with D inserted before B gives [A, D, B, C], so B moves from level 2 to 3.
            m_playList.Insert( index, insertingFullLevelName );
        }
        else {            
            m_playList.Add( insertingFullLevelName );
        }
        isWasChanged = true;
                
        if( isWasChanged ){
            UpdateValues();
            Save( bdf );
        }

        return isWasChanged;
    }

    private void UpdateValues()
    {
        // Rebuilt from scratch, so names no longer reachable from a main entry lose their numbers.
        m_mapLevelNameToLevelNum.Clear();
        
        for( int i = 0; i < m_playList.Count; i++ ){
            int levelNum = i + 1;            
            string name = m_playList[i];
            m_mapLevelNameToLevelNum[name] = levelNum;
            while( m_mapLevelNameSubstitutions.ContainsKey( name ) ){
                name = m_mapLevelNameSubstitutions[name];                
                m_mapLevelNameToLevelNum[name] = levelNum;
            }
        }        
    }

    /// <summary>
    /// For a main entry, removes it with its chain. A substitute is taken out of its chain: the
    /// level before it is linked to the one after it.
    /// </summary>
    private bool Remove( string fullLevelName )
    {
        if( fullLevelName != null && fullLevelName.Length > 0 ){
            int index = m_playList.IndexOf( fullLevelName );
            if( index >= 0 ){
                m_playList.RemoveAt( index );
                RemoveSubstChain( fullLevelName );
                return true;
            }
            // Keys are copied first because the loop changes the dictionary. For example, in
            // A>B>C, removing B gives A>C, while removing C drops A's link. Only the first
            // matching link is changed, and an unknown name returns false.
            foreach( string name in new List<string>( m_mapLevelNameSubstitutions.Keys ) ){
                if( m_mapLevelNameSubstitutions[name] == fullLevelName ){
                    string next;
                    if( m_mapLevelNameSubstitutions.TryGetValue( fullLevelName, out next ) ){
                        m_mapLevelNameSubstitutions[name] = next;
                        m_mapLevelNameSubstitutions.Remove( fullLevelName );
                    }
                    else {
                        m_mapLevelNameSubstitutions.Remove( name );
                    }
                    return true;
                }
            }
            return false;
        }

        return false;
    }

    private bool RemoveSubstChain( string name )
    {
        bool isWasChanged = false;
        // Unlinks every step from the given name onward; returns true when at least one link was
        // removed.
        while( m_mapLevelNameSubstitutions.ContainsKey( name ) ){                
            string temp = m_mapLevelNameSubstitutions[name];
            m_mapLevelNameSubstitutions.Remove( name );
            name = temp;
            isWasChanged = true;
        }
        return isWasChanged;
    }

    public void Rename( BoardDataFile bdf, string oldName, string newName )
    {
        // Handles oldName as a main entry, as the start of a link and as the target of a link, so
        // its chain stays whole under the new name. The map is rebuilt and saved even when oldName
        // is not found.
        int index = m_playList.IndexOf( oldName );
        if( index >= 0 ){
            m_playList[index] = newName;    
        }
            
        if( m_mapLevelNameSubstitutions.ContainsKey( oldName ) ){
            m_mapLevelNameSubstitutions[newName] = m_mapLevelNameSubstitutions[oldName];                
            m_mapLevelNameSubstitutions.Remove( oldName );
        }
        
        foreach( string name in new List<string>( m_mapLevelNameSubstitutions.Keys ) ){
            if( m_mapLevelNameSubstitutions[name] == oldName ){
                m_mapLevelNameSubstitutions[name] = newName;                
            }
        }
                    
        UpdateValues();
        Save( bdf );
    }


}
