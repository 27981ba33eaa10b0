using System;

/// <summary>
/// One game slot (Settings keeps one for the map and one for the levels menu): the board being played with its file,
/// the level number, the type and kind chosen, the list of boards the menu plays through, and the saved game that the
/// next start restores.
/// </summary>
public class GameData
{
    private bool m_isMapGame;
    private GameType m_type;
    private GameKind m_kind;
    private int m_levelNum;
    private BoardDataFile m_boardDataFile;
    private BoardData m_boardData;
    private string[] m_levelNames;
    private bool m_isFinished = true;
    private bool m_isPlayerWon;
    private PersistentData m_persistentData;

    public GameData(bool isMapGame)
    {
        m_isMapGame = isMapGame;
    }

    public bool isMapGame
    {
        get
        {
            return m_isMapGame;
        }
    }

    public GameType type
    {
        get
        {
            return m_type;
        }
    }

    public GameKind kind
    {
        get
        {
            return m_kind;
        }
    }

    public int levelNum
    {
        get
        {
            return m_levelNum;
        }
        set
        {
            m_levelNum = value;
        }
    }

    public BoardDataFile boardDataFile
    {
        get
        {
            return m_boardDataFile;
        }
    }

    public BoardData boardData
    {
        get
        {
            return m_boardData;
        }
    }

    /// <summary>
    /// Boards from editable files can be opened in the editor; built-in ones cannot.
    /// </summary>
    public bool allowEdit
    {
        get
        {
            return m_boardDataFile != null && m_boardDataFile.allowEdit;
        }
    }

    /// <summary>
    /// True when no board was started yet or the last one has ended.
    /// </summary>
    public bool isFinished
    {
        get
        {
            return m_isFinished;
        }
    }

    /// <summary>
    /// The saved game the next start of this slot restores; GameController reads it once and sets it to null.
    /// </summary>
    public PersistentData persistentData
    {
        get
        {
            return m_persistentData;
        }
        set
        {
            m_persistentData = value;
        }
    }

    public void SetGameTypeKind(GameType type, GameKind kind)
    {
        m_type = type;
        m_kind = kind;
    }

    /// <summary>
    /// Starts a new board; levelNames (may be null) are the boards StartNextBoard goes through.
    /// </summary>
    public void StartBoard(BoardDataFile boardDataFile, BoardData boardData, string[] levelNames)
    {
        m_boardDataFile = boardDataFile;
        m_boardData = boardData;
        m_levelNames = levelNames;
        m_isFinished = false;
        m_isPlayerWon = false;
        m_persistentData = null;
    }

    /// <summary>
    /// Starts the board after the current one in the level names, the first one after the last; keeps the current
    /// board when there is no list or the next board does not load.
    /// </summary>
    public void StartNextBoard()
    {
        if (m_levelNames == null || m_levelNames.Length == 0 || m_boardData == null)
        {
            return;
        }
        int index = Array.IndexOf(m_levelNames, m_boardData.name);
        string name = m_levelNames[(index + 1) % m_levelNames.Length];
        if (m_boardDataFile.LoadBoardData(name))
        {
            StartBoard(m_boardDataFile, m_boardDataFile.boardData, m_levelNames);
        }
    }

    /// <summary>
    /// The game on the current board has ended (won or lost).
    /// </summary>
    public void FinishCurrentBoard()
    {
        m_isFinished = true;
    }

    /// <summary>
    /// The player left the board for good; its pending saved game is dropped as well.
    /// </summary>
    public void FinishBoard()
    {
        m_isFinished = true;
        m_persistentData = null;
    }

    /// <summary>
    /// A won map level is passed: the map (the editable map in editor mode) opens the level after it.
    /// </summary>
    public void SetPlayerWon(bool value)
    {
        m_isPlayerWon = value;
        if (value && m_isMapGame)
        {
            if (CommonSpace.instance.mapModel.isEditorMode)
            {
                Backup.instance.passedEditLevel = Math.Max(Backup.instance.passedEditLevel, m_levelNum);
            }
            else
            {
                Backup.instance.passedLevel = Math.Max(Backup.instance.passedLevel, m_levelNum);
            }
        }
    }
}
