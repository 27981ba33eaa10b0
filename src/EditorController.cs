/*
 * Runs the level editor. It finds the cell and ball board components on the object tagged
 * EditorBoard, switches between the main, params, board list and tutorial GUIs, and moves
 * BoardData between the cell board and a BoardDataFile to create, load, save, rename, copy and
 * play levels. Update polls the menu data every frame and starts over with a new BoardDataFile
 * when the game type or kind changes or the file has been dropped. It also runs the deferred
 * current-board load and treats Escape as a back key. Cell views call back through
 * selectedCellType, isTutorial, isBlocked and ApplyTutorialTool, and changes to saved levels set
 * CommonSpace's editableLevelsChanged flag.
 */
using UnityEngine;

public class EditorController : MonoBehaviour
{
    EditorBoardCells m_boardCells;
    EditorBoardBalls m_boardBalls;
    BoardData m_boardData;
    GUIMain m_guiMain;
    GUIParams m_guiParams;
    GUIBoards m_guiBoards;
    GUITutorial m_guiTutorial;
    Tutorial m_tutorial;
    string m_levelName;
    BoardDataFile m_boardDataFile;
    bool m_loadCurrentGameBoard;
    GameType m_type;
    GameKind m_kind;

    public BoardData boardData
    {
        get
        {
            return m_boardData;
        }
    }

    void Awake()
    {
        // Both board components are looked up on the one object tagged EditorBoard. The cells
        // object starts inactive until a board exists, and every GUI except the main one starts
        // disabled.
        m_boardBalls = GameObject.FindWithTag("EditorBoard").GetComponent<EditorBoardBalls>();
        m_boardCells = GameObject.FindWithTag("EditorBoard").GetComponent<EditorBoardCells>();
		m_boardCells.gameObject.SetActive(false);
        m_guiMain = GetComponent<GUIMain>();
        m_guiParams = GetComponent<GUIParams>();
        m_guiParams.enabled = false;
        m_guiBoards = GetComponent<GUIBoards>();
        m_guiBoards.enabled = false;
        m_guiTutorial = GetComponent<GUITutorial>();
        m_guiTutorial.enabled = false;

        ScreenSettings.instance.Init();
    }

    void Update()
    {
        GameData gameData = Settings.instance.GetMenuData();
        // A null m_boardDataFile also takes this branch. After ClearBoard, a fresh file for the
        // menu's type and kind is therefore built on the next frame, and any loaded board and
        // level name are dropped.
        if (gameData.type != m_type || gameData.kind != m_kind || m_boardDataFile == null)
        {
			m_type = gameData.type;
			m_kind = gameData.kind;
            m_boardDataFile = new BoardDataFile(m_type, m_kind);
            m_boardData = null;
            m_levelName = null;
			m_boardCells.Clear();
			m_boardCells.gameObject.SetActive(false);
        }

        // EditCurrentBoard only sets this flag, and the load runs here after the branch above. The
        // game's file therefore replaces any file built earlier in the same Update.
        if (m_loadCurrentGameBoard)
        {
            m_loadCurrentGameBoard = false;
            LoadCurrentGameBoard();
        }

        // Escape closes the topmost view in this order: params, board list, tutorial, and
        // otherwise leaves the editor. The current step goes to the balls board before
        // ShowTutorial(false) saves and clears the tutorial.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (m_guiParams.enabled)
            {
                ShowParams(false);
            }
            else if (m_guiBoards.enabled)
            {
                ShowBoardDataList(false);
            }
            else if (m_isTutorial)
            {
                OnTutorialStepChanging();
                ShowTutorial(false);
            }
            else
            {
                GoToLevelMenu();
            }
        }
    }

    void OnDestroy()
    {
        m_boardBalls = null;
        m_boardCells = null;
        m_boardData = null;
        m_guiMain = null;
        m_guiParams = null;
        m_guiBoards = null;
        m_boardDataFile = null;
    }

    public float topGuiHeight
    {
        get
        {
            return m_guiMain.topGuiHeight;
        }
    }

    /// <summary>
    /// Every cell reads this on each ApplyTool to decide what the click does.
    /// </summary>
    public int selectedCellType
    {
        get
        {
            return m_guiMain.selectedCellType;
        }
    }

	bool m_isTutorial;
    public bool isTutorial
    {
        get
        {
            return m_isTutorial;
        }
    }

    public Tutorial tutorial
    {
        get
        {
            return m_tutorial;
        }
    }

    /// <summary>
    /// Set from outside; while it is true, cells ignore ApplyTool.
    /// </summary>
    bool m_isBlocked;
    public bool isBlocked
    {
		get
        {
			return m_isBlocked;
        }
        set
        {
			m_isBlocked = value;
        }
    }

    public string levelName
    {
        get
        {
            return m_levelName;
        }
    }

    public void Create()
    {
		m_boardData = new BoardData(m_type, m_kind);
        // A null level name marks the board as never saved, so the first SaveBoardData saves it
        // instead of renaming. Cell colliders are turned off while Source or Target is selected,
        // matching the tools that cells skip.
        m_levelName = null;
        m_guiMain.UpdateLevel(m_boardData);
        ShowParams(false);

		m_boardCells.CreateBoard(this);		
        m_boardCells.EnableWallSelection(selectedCellType == (int)EditorInventoryItemType.Source
            || selectedCellType == (int)EditorInventoryItemType.Target);
		
		CommonSpace.instance.editableLevelsChanged = true;
	}

    public void ShowParams(bool show)
    {       
        m_guiMain.enabled = !show;
        m_guiBoards.enabled = false;
        m_guiParams.enabled = show;
        m_guiTutorial.enabled = false;
        // The cell board is shown only when params are hidden and a board exists.
        m_boardCells.gameObject.SetActive(!show && m_boardData != null);
    }

    public void ShowBoardDataList(bool show)
    {
        m_guiMain.enabled = !show;
        m_guiBoards.enabled = show;
        m_guiParams.enabled = false;
        m_guiTutorial.enabled = false;
        m_boardCells.gameObject.SetActive(!show && m_boardData != null);
        if (show)
        {
            m_guiBoards.SetBoardDataNames(m_boardDataFile.GetSavedLevelNamesArray(),
                m_boardDataFile.GetSavedTutorialNamesSet());
        }
    }

    public void ShowTutorial(bool show)
    {
        // Showing builds a new Tutorial from the current file; hiding saves the tutorial, clears
        // it and drops it. Either way, the cell board is activated and rebuilt. Hiding also clears
        // the balls, and showing loads the tutorial into its GUI.
        if (show)
        {
            m_tutorial = new Tutorial(m_boardDataFile);
        }
        else
        {
            m_tutorial.Save();
			m_tutorial.Clear();
            m_tutorial = null;
            CommonSpace.instance.editableLevelsChanged = true;
        }

        m_guiMain.enabled = !show;
        m_guiBoards.enabled = false;
        m_guiParams.enabled = false;
        m_guiTutorial.enabled = show;
        m_isTutorial = show;
        m_boardCells.gameObject.SetActive(true);
        m_boardCells.CreateBoard(this);
        if (!show)
        {
            m_boardBalls.Clear();
        }
        else
        {
            m_guiTutorial.UpdateFromTutorial();
        }
    }

    public void OnTutorialStepChanging()
    {
        m_boardBalls.UpdateTutorialStep(m_tutorial.currentStep);
    }

    public void OnTutorialStepChanged()
    {
        m_boardBalls.ShowTutorialStep(m_tutorial.currentStep);
    }

    public bool BoardDataExists()
    {
        // The file answers for whichever boardData it holds, so the current board is assigned
        // first.
        m_boardDataFile.boardData = m_boardData;
        return m_boardDataFile.BoardDataExists();
    }

    public bool CopyBoardData()
    {
        // This runs only when the board was loaded or saved under a name that differs from its
        // current full name; otherwise it returns false and writes nothing.
        bool copied = false;
        string curLevelName = m_boardData.fullName;
        if (m_levelName != null && m_levelName != curLevelName)
        {
            //m_boardData.name may change while updating level (in Save)
            //so save the source name and change m_boardData.name
            //while Saving. Then back to the source name.
            string srcLevelName = m_boardData.name;
            // Strips typeKindShortString plus one separator character from the stored full name.
            // For example, a 2-character prefix and an 8-character stored name leave the last 5
            // characters. The current contents are saved under the old name, then the new name is
            // restored and saved, and the tutorial is copied across.
            m_boardData.name = m_levelName.Substring(m_boardData.typeKindShortString.Length + 1);
            m_boardCells.UpdateLevel();
            m_boardDataFile.boardData = m_boardData;
            m_boardDataFile.Save();
            m_boardData.name = srcLevelName;
            m_boardDataFile.Save();
            m_boardDataFile.CopyTutorial(m_levelName, curLevelName);
            m_levelName = curLevelName;
            copied = true;
            CommonSpace.instance.editableLevelsChanged = true;
        }
        return copied;
    }

    public void SaveBoardData()
    {
        // The cell board's state is written into the board data before anything goes to the file.
        m_boardCells.UpdateLevel();
        m_boardDataFile.boardData = m_boardData;

        string oldLevelName = m_levelName;
        m_levelName = m_boardData.fullName;
        // If the full name changed since the last load or save, the level, its tutorial and its
        // play-list entry are renamed. A new board, whose name is null, or an unchanged name takes
        // the plain Save path.
        if (oldLevelName != null && oldLevelName != m_levelName)
        {
            m_boardDataFile.Rename(oldLevelName, m_levelName);
            m_boardDataFile.RenameTutorial(oldLevelName, m_levelName);
            m_boardDataFile.RenameInPlayList(oldLevelName, m_levelName);
            CommonSpace.instance.editableLevelsChanged = true;
        }
        else
        {
            m_boardDataFile.Save();
        }
    }

    public void PlayEditedGame()
    {
        if (m_boardData == null)
        {
            return;
        }

        Settings.instance.GetMenuData().StartBoard(m_boardDataFile, m_boardData, m_boardDataFile.GetSavedLevelNamesArray());
        // ClearBoard drops the file, so Update builds a new one for the menu's type and kind once
        // the editor runs again.
        ClearBoard();
        MenuController.instance.ShowGame(true, false);
    }

    public void LoadBoardData(string name)
    {
        // If the load fails, the current board, name and views are left unchanged.
        if (m_boardDataFile.LoadBoardData(name))
        {
            m_boardData = m_boardDataFile.boardData;
            m_levelName = m_boardData.fullName;
            ShowBoardDataList(false);
            m_guiMain.UpdateFromLevel(m_boardData);
            m_boardCells.CreateBoard(this);
            m_boardCells.EnableWallSelection(selectedCellType == (int)EditorInventoryItemType.Source
                || selectedCellType == (int)EditorInventoryItemType.Target);
        }
    }

    public string GetBoardDataDir()
    {
        return m_boardDataFile.GetBoardDataDir();
    }

    public void GoToLevelMenu()
    {
        ClearBoard();
        MenuController.instance.ShowLevelMenu();
    }

    public void EditCurrentBoard()
    {
        m_loadCurrentGameBoard = true;
    }

    void LoadCurrentGameBoard()
    {
        // Takes the file from the game data of the running game, chosen by whether it is a map
        // game, and edits the board that file already holds.
        m_boardDataFile = Settings.instance.GetGameData(CommonSpace.instance.gameController.isMapGame).boardDataFile;
        m_boardData = m_boardDataFile.boardData;
        m_levelName = m_boardData.fullName;
        m_guiMain.UpdateFromLevel(m_boardData);
        m_boardCells.gameObject.SetActive(true);
        m_boardCells.CreateBoard(this);
        m_boardCells.EnableWallSelection(selectedCellType == (int)EditorInventoryItemType.Source
            || selectedCellType == (int)EditorInventoryItemType.Target);
    }

    void ClearBoard()
    {
        // Empties both boards, drops the file and the data, and hides the cells; Update then
        // rebuilds the file.
        m_boardBalls.Clear();
        m_boardCells.Clear();
        m_boardDataFile = null;
        m_boardData = null;
        m_boardCells.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the new selection matters here; the old one is ignored.
    /// </summary>
    public void OnInventoryChanged(int oldSelectedCellType, int selectedCellType)
    {
        m_boardCells.EnableWallSelection(selectedCellType == (int)EditorInventoryItemType.Source
            || selectedCellType == (int)EditorInventoryItemType.Target);
    }

    public void ApplyTutorialTool(EditorCellView cell)
    {
        // Placement actions go to the cell board, and a successful Source placement clears the
        // step's inventory and refreshes the tutorial GUI. Every other tool acts on the ball,
        // except the Colors tool on a cell with more than one ball colour, which first goes to the
        // GUI's ValidateColorNum.
        if (!m_isTutorial || cell == null || cell.model == null)
        {
            return;
        }

        TutorialToolData toolData = m_guiTutorial.GetToolData();
        if (toolData.tool == EditorTutorialTool.Actions)
        {
            if (toolData.action == EditorTutorialAction.Source
                || toolData.action == EditorTutorialAction.Target
                || toolData.action == EditorTutorialAction.Flag
                || toolData.action == EditorTutorialAction.Plate
                || toolData.action == EditorTutorialAction.Swirl
                || toolData.action == EditorTutorialAction.InfoElement)
            {
                if (m_boardCells.ApplyTutorialInventory(cell, toolData)
                    && toolData.tool == EditorTutorialTool.Actions
                    && toolData.action == EditorTutorialAction.Source)
                {
                    m_tutorial.currentStep.inventory = null;
                    m_guiTutorial.UpdateTutorialInventory();
                }
                return;
            }
        }

        int colorNum = m_boardBalls.GetBallColorCount(cell);
        if (toolData.tool == EditorTutorialTool.Colors && colorNum > 1)
        {
            m_guiTutorial.ValidateColorNum(cell, colorNum);
        }
        else
        {
            ApplyTutorialToolToBall(cell, toolData);
        }
    }

    public void ApplyTutorialToolToBall(EditorCellView cell, TutorialToolData toolData)
    {
        m_boardBalls.ApplyTutorialTool(cell, toolData);
    }

    public void UpdateTutorialInventory()
    {
        m_guiTutorial.UpdateTutorialInventory();
    }

    public void TutorialInventoryChanged()
    {
        // When the current step has an inventory, its tutorial source is removed from the board.
        // This is the counterpart of ApplyTutorialTool clearing the inventory when a source is
        // placed.
        InventoryType? inventory = m_tutorial.currentStep.inventory;
        if (inventory != null)
        {
            m_boardCells.ClearTutorialSource();
        }
    }

    public int totalEmittedMonsters
    {
        get
        {
            return m_boardBalls.totalEmittedMonsters;
        }
    }

    public void IncreaseTotalEmittedMonsters(int delta)
    {
		m_boardBalls.IncreaseTotalEmittedMonsters(delta);
    }
}
