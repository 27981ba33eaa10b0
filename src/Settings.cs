/// <summary>
/// Build flags and the two game slots: the map game and the levels-menu game. The game screen holds the game of one
/// slot at a time; StartNewGame and ReturnToGame tell which.
/// </summary>
public class Settings
{
    /// <summary>
    /// The release build: lives, analytics and the saved-game rules are in force.
    /// </summary>
    public static bool isPlayerVersion = true;
    /// <summary>
    /// Developer tools; turned on only by the map's code pad: fullVersionPwd has no value in this build.
    /// </summary>
    public static bool isFullVersion = false;
    public static bool isShowInfo = true;
    public static readonly string fullVersionPwd;
    public static readonly string resetMapPwd = "1414";
    public static readonly string introPwd = "2718";

    private const string SETUP_3 = "3";

    private static Settings m_instance = new Settings();

    private GameData m_mapGameData = new GameData(true);
    private GameData m_menuGameData = new GameData(false);
    /// <summary>
    /// Slot and board of the game the game screen holds; null before the first start.
    /// </summary>
    private bool? m_isMapGame;
    private string m_gameFullName;

    public bool isAllLevelsAccessible;
    public bool isStrictFigures;
    public bool isEarlyTutorialPath;
    public string setupDir = string.Empty;

    public static Settings instance
    {
        get
        {
            return m_instance;
        }
    }

    private Settings()
    {
    }

    public GameData mapGameData
    {
        get
        {
            return m_mapGameData;
        }
    }

    public bool isSetup3
    {
        get
        {
            return setupDir == SETUP_3;
        }
    }

    /// <summary>
    /// True when the game screen does not hold the menu game, so the levels menu cannot continue it.
    /// </summary>
    public bool isGameChanged
    {
        get
        {
            return m_isMapGame != false;
        }
    }

    public GameData GetGameData(bool isMapGame)
    {
        return isMapGame ? m_mapGameData : m_menuGameData;
    }

    public GameData GetMenuData()
    {
        return m_menuGameData;
    }

    public void StartNewGame(bool isMapGame)
    {
        BoardData boardData = GetGameData(isMapGame).boardData;
        m_isMapGame = isMapGame;
        m_gameFullName = boardData != null ? boardData.fullName : null;
    }

    /// <summary>
    /// The game screen shows the slot's game again. If it still holds that game, a saved game loaded meanwhile is not
    /// needed; otherwise the slot's game starts again, restoring its saved game.
    /// </summary>
    public void ReturnToGame(bool isMapGame)
    {
        GameData gameData = GetGameData(isMapGame);
        if (m_isMapGame == isMapGame && gameData.boardData != null && gameData.boardData.fullName == m_gameFullName)
        {
            gameData.persistentData = null;
        }
        else
        {
            CommonSpace.instance.gameController.state = GameState.START;
        }
    }

    /// <summary>
    /// Puts the slot's saved game of the level named levelName (the name without its type and kind folder) with its
    /// board into the slot, for the next start to restore. False when the slot's saved game is of another level or its
    /// board does not load.
    /// </summary>
    public bool LoadSavedGame(string levelName, bool isMapGame)
    {
        GameData gameData = GetGameData(isMapGame);
        PersistentData data = Backup.instance.LoadGame(gameData);
        if (data == null || !data.dict.ContainsKey("name") || data.dict["name"].ToString() != levelName)
        {
            return false;
        }
        GameType type = Helper.ToEnum<GameType>(data.dict["type"].ToString());
        GameKind kind = Helper.ToEnum<GameKind>(data.dict["kind"].ToString());
        // Group 2 marks a game on an editable board, 1 one on a built-in board (GameController.ToPersistentData).
        BoardDataFile boardDataFile = Helper.ToInt(data.dict["group"]) == 2 ? new BoardDataFile(type, kind) : new BoardDataAsset(type, kind);
        if (!boardDataFile.LoadBoardData(levelName))
        {
            return false;
        }
        gameData.StartBoard(boardDataFile, boardDataFile.boardData, null);
        gameData.persistentData = data;
        return true;
    }
}
