/*
 * Holds the map's level state for one mode and forwards most playlist queries to a MapPlayListNew.
 * Init must run first. It picks a BoardDataFile in editor mode or a BoardDataAsset otherwise, then
 * loads the playlist through it. Next it turns a board name held in Backup into a level number,
 * and finally it sets the current level to one past the passed level. Checkpoint and road names
 * are recognised by their prefixes. The editing methods change the playlist only in editor mode
 * and return false otherwise.
 */
using System.Collections.Generic;

public class MapModel
{
    private MapPlayListNew m_mapPlayList = null;
    /// <summary>
    /// One past the passed level, set by ValidateCurrentBoard; IsCurrent, IsUnlocked and
    /// GetCurrentCheckpoint all measure against it.
    /// </summary>
    private int m_currentLevelNum = 0;
    private bool m_isEditorMode = false;
    private BoardDataFile m_boardDataFile = null;
    /// <summary>
    /// Set only after every step of Init has run.
    /// </summary>
    private bool m_isInitialized = false;    
    
    public MapModel()
    {        
    }

    public bool isInitialized
    {
        get{ return m_isInitialized; }
    }

    public bool isEditorMode
    {
        get{ return m_isEditorMode; }
    }
    
    public void Init( bool isEditorMode, IList<string> checkPointNames, IDictionary<string, int> mapCheckPointNameToIndex )
    {
        m_isEditorMode = isEditorMode;        

        // Both branches are held through the BoardDataFile type, so the playlist and tutorial
        // calls go to whichever object is made here.
        m_boardDataFile = m_isEditorMode ? 
            new BoardDataFile( GameType.Shapes, GameKind.Survival ) :
            new BoardDataAsset( GameType.Shapes, GameKind.Survival );

        m_mapPlayList = new MapPlayListNew();
        m_mapPlayList.Init( m_boardDataFile, checkPointNames, mapCheckPointNameToIndex );
        // Runs after the playlist is loaded, because the name lookup needs it. It must also run
        // before ValidateCurrentBoard, which reads the level number this step may write.
        TmpConvertLevelNameToLevelNum();
        ValidateCurrentBoard();

        m_isInitialized = true;
    }

    private void TmpConvertLevelNameToLevelNum()
    {
        // Any exception is ignored, so Init still goes on to ValidateCurrentBoard with whatever
        // passed level Backup holds.
        try
        {
            string name = m_isEditorMode ? Backup.instance.passedEditBoard : Backup.instance.passedBoard;
            // A non-empty name becomes its level number, which is 0 when the playlist lacks it.
            // The name is then emptied, so a later Init skips the conversion.
            if( name != null && name.Length > 0 )
            {
                if( m_isEditorMode ){
                    Backup.instance.passedEditLevel = GetLevelNumForLevelName( name );
                    Backup.instance.passedEditBoard = string.Empty;
                }
                else {
                    Backup.instance.passedLevel = GetLevelNumForLevelName( name );
                    Backup.instance.passedBoard = string.Empty;
                }
            }
        }catch{
        }
    }

    public int GetCycleCount( int additionalLevelCount )
    {
        return m_mapPlayList.GetCycleCount( additionalLevelCount );
    }

    public int GetLevelNum( int cycle, string checkPointName, bool isValid )
    {
        return m_mapPlayList.GetLevelNum( cycle, checkPointName, isValid );
    }

    public int GetCurrentLevelNum()
    {
        return m_currentLevelNum;
    }

    public int GetLevelNumForLevelName( string levelFullName )
    {
        return m_mapPlayList.GetLevelNumForLevelName( levelFullName );
    }

    public string GetLevelFullName( int cycle, string checkPointName, int index )
    {
        return m_mapPlayList.GetLevelFullName( cycle, checkPointName, index );
    }

    public string GetLevelFullName( int levelNum, int index )
    {
        return m_mapPlayList.GetLevelFullName( levelNum, index );
    }

    public IList<string> GetAllLevelFullNames( int cycle, string checkPointName )
    {
        return m_mapPlayList.GetAllLevelFullNames( cycle, checkPointName );
    }

    public IList<string> GetAllLevelFullNames( int levelNum )
    {
        return m_mapPlayList.GetAllLevelFullNames( levelNum );
    }

    public bool HasTutorial( string levelFullName )
    {
        return m_boardDataFile.TutorialExists( levelFullName );
    }

    public bool IsAfterLast( int levelNum, int additionalLevelCount )
    {
        return m_mapPlayList.IsAfterLast( levelNum, additionalLevelCount );
    }

    public bool IsValidCheckPoint( string checkPointName )
    {
        // Needs the prefix plus at least one more character: "point_3" passes, while "point_"
        // alone fails. A null name throws.
        return checkPointName.Length > 6 && checkPointName.Substring( 0, 6 ) == "point_";
    }

    public bool IsValidRoad( string roadName )
    {
        // Same rule with the "leg_" prefix: "leg_2" passes, "leg_" fails.
        return roadName.Length > 4 && roadName.Substring( 0, 4 ) == "leg_";
    }
    
    public bool IsLevelInPlayList( string fullLevelName )
    {
        bool isExists = m_mapPlayList.LevelExists( fullLevelName );
        return isExists;
    }
    
    public bool IsLevelExists( int levelNum ){
        return m_mapPlayList.LevelExists( levelNum );
    }

    public bool IsLevelAccessible( int levelNum )
    {
        // Levels up to and including the current one are accessible. For example, passed level 4
        // gives current level 5, so level 5 is accessible.
        return levelNum <= m_currentLevelNum;
    }
    
    public bool IsCurrent( string checkPointName, int cycle )
    {
        return checkPointName == GetCurrentCheckpoint( cycle );
    }
    
    public bool IsUnlocked( string name, int cycle, bool isRoad )
    {
        if( isRoad ){
            // A road maps to the checkpoint with the same suffix: "leg_5" becomes "point_5". The
            // first four characters are replaced without checking them.
            name = "point_" + name.Substring( 4 );
        }
        // isValid is false, so a number comes back even past the end of the playlist. The
        // comparison is strict: with current level 5, level 4 is unlocked but level 5 is not.
        int tempLevelNum = GetLevelNum( cycle, name, false );
        return tempLevelNum < m_currentLevelNum;
    }
    
    public int GetPassedLevel()
    {
        return m_isEditorMode ? Backup.instance.passedEditLevel : Backup.instance.passedLevel;
    }
    
    public void ValidateCurrentBoard()
    {
        // For example, a passed level of 0 makes level 1 current.
        int passedLevelNum = GetPassedLevel();
        m_currentLevelNum = passedLevelNum + 1;                                
    }
            
    public int GetCycle( int levelNum )
    {
        return m_mapPlayList.GetCycle( levelNum ); 
    }
    
    public string GetCurrentCheckpoint( int cycle )
    {
        // Null when the current level lies in another cycle, so IsCurrent is false for every
        // checkpoint of that cycle.
        if( m_mapPlayList.GetCycle( m_currentLevelNum ) != cycle ){
            return null;    
        }
        
        return m_mapPlayList.GetCheckPointName( m_currentLevelNum );
    }

    public string GetCheckPointNameInCycle( int cycle, int level )
    {
        // Null unless the level falls in the given cycle; otherwise the checkpoint is found from
        // the level number alone.
        if( m_mapPlayList.GetCycle( level ) != cycle ) {
            return null;
        }

        return m_mapPlayList.GetCheckPointName( level );
    }

    /// <summary>
    /// Expects "XY/name": X 'L' means Lines and anything else Shapes; Y is 'S', 'P' or 'T', and any
    /// other letter means Figures. Text after a second '/' is dropped. Returns null with
    /// Lines/Terminator when the input does not fit.
    /// </summary>
    public static string ParseLevelFullName( string levelFullName, out GameType type, out GameKind kind )
    {
        type = GameType.Lines;
        kind = GameKind.Terminator;
        string name = null;

        if( levelFullName != null ){
            string[] arr = levelFullName.Split( new char[]{ '/' } );
            // Needs a slash and at least two prefix letters. "SP/board1" gives Shapes, Plates and
            // "board1", while "S/board1" keeps the defaults and returns null. "LS/" gives an empty
            // name.
            if( arr.Length > 1 && arr[0].Length > 1 ){
                name = arr[1];
                char t = arr[0][0];
                char k = arr[0][1];
                type = (t == 'L') ? GameType.Lines : GameType.Shapes;
                kind = (k == 'S') ? GameKind.Survival : ((k == 'P') ? GameKind.Plates : ((k == 'T') ? GameKind.Terminator : GameKind.Figures));
            }
        }            
        
        return name;
    }

    public bool Delete( string fullLevelName )
    {
        // Outside editor mode, this and the following edit methods leave the playlist alone and
        // report no change.
        return m_isEditorMode ? m_mapPlayList.Delete( m_boardDataFile, fullLevelName ) : false;
    }

    public bool Add( string fullLevelName, string newFullLevelName )
    {
        return m_isEditorMode ? m_mapPlayList.Add( m_boardDataFile, fullLevelName, newFullLevelName ) : false;
    }

    public bool Set( string fullLevelName, string newFullLevelName )
    {
        return m_isEditorMode ? m_mapPlayList.Set( m_boardDataFile, fullLevelName, newFullLevelName ) : false;
    }

    public bool Insert( string fullLevelName, string insertingFullLevelName )
    {
        return m_isEditorMode ? m_mapPlayList.Insert( m_boardDataFile, fullLevelName, insertingFullLevelName ) : false;
    }

    public void RenameInPlayList( string oldName, string newName )
    {
        if( m_isEditorMode ){
            m_mapPlayList.Rename( m_boardDataFile, oldName, newName );
        }
    }

}
