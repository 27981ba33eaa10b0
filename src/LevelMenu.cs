/*
 * Draws a centred IMGUI menu listing the levels for the current game type and kind from one of two
 * sources, editable boards or main boards, and opens the level the player clicks. Update watches
 * the menu data from Settings and rebuilds the active list when the type or kind changes, when
 * Refresh is pressed, or when the shown list has not been loaded yet; OnGUI only reads the cached
 * arrays. Each source keeps sorted level names plus a parallel array of display labels. A click
 * index is mapped back through the names array to load that board and start the game through
 * MenuController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelMenu : MonoBehaviour {
	public GUISkin menuSkin;
	public float   areaWidth;
	public float   areaHeight;
	/// <summary>
	/// Maximum height of the scrolling level list; a longer list scrolls inside it.
	/// </summary>
	public float   listMaxHeight;
	
	private Vector2 scrollPosition;
    private bool    m_initialized;

	// editable
	private bool     m_editableLevels;
	/// <summary>
	/// Editable boards come from a BoardDataFile rebuilt on every reload; m_editableLevels starts
	/// false, so the main boards are the first list loaded.
	/// </summary>
	private BoardDataFile m_boardDataFileAdditional;
	private string[] m_editableLevelNames;
	/// <summary>
	/// Labels share indices with the sorted names, and a tutorial level gets a "&lt;T&gt; " prefix
	/// in its label only.
	/// </summary>
	private string[] m_editableLevelLabels;
	private HashSet<string> m_editableTutorialNames;
	
	// main
	private BoardDataFile m_boardDataFileMain;
	private string[] m_mainLevelNames;
	private string[] m_mainLevelLabels;
	private HashSet<string> m_mainTutorialNames;

    /// <summary>
    /// Copy of menuSkin.button with bottom-left alignment, created in Start and used for every
    /// level button.
    /// </summary>
    private GUIStyle m_selectionGridStyle;
    private GameType m_type;
    private GameKind m_kind;
	/// <summary>
	/// Set by the Refresh button during OnGUI and cleared by the next Update, which does the reload
	/// outside the GUI pass.
	/// </summary>
	private bool     m_needRefresh;

	//-------------------------------------------------------------------------
	private void Start() {
        ScreenSettings.instance.Init();
        m_selectionGridStyle = new GUIStyle(menuSkin.button);
        m_selectionGridStyle.alignment = TextAnchor.LowerLeft;
    }
	
	//-------------------------------------------------------------------------
	private void Update() {
        var gameData = Settings.instance.GetMenuData();
        // Reload when forced, when type or kind changed, or when the source being shown has never
        // been loaded (its names are null).
        if(m_needRefresh || gameData.type != m_type || gameData.kind != m_kind ||
                        m_editableLevels && m_editableLevelNames == null ||
                        !m_editableLevels && m_mainLevelNames == null) {
            m_needRefresh = false;
            // A type or kind change drops both sources, so the hidden one is reloaded when
            // switched to instead of showing boards for the old type.
            if(gameData.type != m_type || gameData.kind != m_kind) {
                m_editableLevelNames = null;
                m_editableLevelLabels = null;
                m_mainLevelNames = null;
                m_mainLevelLabels = null;
            }
            m_type = gameData.type;
            m_kind = gameData.kind;

            if(m_editableLevels) {
                ShowEditableLevels(true);
            } else {
                ShowMainLevels(true);
            }
        }

        // Escape returns to the main menu from either list.
        if (Input.GetKeyUp(KeyCode.Escape)) {
            GoToMainMenu();
        }
	}
	
	//-------------------------------------------------------------------------
	private void OnGUI() {
		// GUI scale (Back to original size in my sample)
        ScreenSettings.instance.SetGuiMatrix();

        // Change GUISkin
        GUI.skin = menuSkin;

        // Get center of window
        float originX = ScreenSettings.width * 0.5f - areaWidth * 0.5f;
        // Centres the fixed-size area; e.g. a width of 1024 with areaWidth 400 gives originX 312.
        float originY = ScreenSettings.height * 0.5f - areaHeight * 0.5f;

        // Begin specifiec region
        GUILayout.BeginArea(new Rect(originX, originY, areaWidth, areaHeight));

	    GUILayout.BeginHorizontal();
        GUILayout.Label(m_type + " " + m_kind, GUILayout.MinWidth(200));
	    GUILayout.FlexibleSpace();
	    if (m_editableLevels && GUILayout.Button("Refresh")) {
	        m_needRefresh = true;
	    }
        GUILayout.EndHorizontal();

        scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.MaxHeight(listMaxHeight));
        // Passing -1 as the selection every frame keeps no button highlighted, so SelectionGrid
        // returns a value above -1 only in the frame a button is clicked.
        int number = -1;
		if(m_editableLevels) {
	        if(m_editableLevelLabels != null) {
	            number = GUILayout.SelectionGrid(number, m_editableLevelLabels, 1, m_selectionGridStyle);
	            if (number > -1) {
	                OpenEditableLevel(number, MenuController.screen.Game);
	            }
	        }
		} else {
	        if(m_mainLevelLabels != null) {
	            number = GUILayout.SelectionGrid(number, m_mainLevelLabels, 1, m_selectionGridStyle);
	            if (number > -1) {
	                OpenMainLevel(number, MenuController.screen.Game);
	            }
	        }
		}
        GUILayout.EndScrollView();

        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical(GUI.skin.box);
	    if (m_editableLevels) {
	        GUILayout.BeginHorizontal();
	        if (GUILayout.Button("Editor")) {
                GoToEditor();
	        }
	        if (GUILayout.Button("Main Boards")) {
                // Switches without reloading; if the main names are still null, the next Update
                // sees that and loads them.
                ShowMainLevels(false);
            }
	        GUILayout.EndHorizontal();
        } else {
	        if (GUILayout.Button("Editable Boards")) {
                ShowEditableLevels(false);
            }
        }
	    GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        // Continue Playing is offered only when Settings reports the game unchanged and the
        // current game data is not finished.
        if(!Settings.instance.isGameChanged && !Settings.instance.GetGameData(false).isFinished && GUILayout.Button("Continue Playing")) {
            GoToGame();
        }
        if (GUILayout.Button("Main Menu")) {
            GoToMainMenu();
        }
	    GUILayout.EndHorizontal();
        GUILayout.EndVertical();

        // End specifiec region
        GUILayout.EndArea();
	}

    //-------------------------------------------------------------------------
    // load data for board file
    //-------------------------------------------------------------------------
    private void OpenMainLevel(int levelNum, MenuController.screen screen) {
        // levelNum indexes the sorted names, which share their order with the labels; if
        // LoadBoardData returns false nothing else happens and the menu stays open.
        if(m_boardDataFileMain.LoadBoardData(m_mainLevelNames[levelNum])) {
            // StartBoard receives the board source, its loaded data and the whole sorted name
            // list.
            Settings.instance.GetMenuData().StartBoard(m_boardDataFileMain, m_boardDataFileMain.boardData, m_mainLevelNames);
            MenuController.instance.ShowGame(true, false);
        }
    }

    //-------------------------------------------------------------------------
    // load data for board file
    //-------------------------------------------------------------------------
    private void OpenEditableLevel(int levelNum, MenuController.screen screen) {
        if(m_boardDataFileAdditional.LoadBoardData(m_editableLevelNames[levelNum])) {
            Settings.instance.GetMenuData().StartBoard(m_boardDataFileAdditional, m_boardDataFileAdditional.boardData, m_editableLevelNames);
            MenuController.instance.ShowGame(true, false);
        }
    }

    //-------------------------------------------------------------------------
    private void ShowEditableLevels(bool reload)
    {
		m_editableLevels = true;
		if(reload) {
			ReloadEditableLevels();
		}
    }

    //-------------------------------------------------------------------------
    public void ReloadEditableLevels()
    {
		// A fresh BoardDataFile for the current type and kind, so the list shows what is saved at
		// the moment of the reload.
		m_boardDataFileAdditional     = new BoardDataFile(m_type, m_kind);

	    // load level names
	    m_editableLevelNames = m_boardDataFileAdditional.GetSavedLevelNamesArray();
	    // Sorting before the labels are built keeps label i pointing at name i, which
	    // OpenEditableLevel relies on.
	    Array.Sort(m_editableLevelNames);

		m_editableTutorialNames = m_boardDataFileAdditional.GetSavedTutorialNamesSet();

		m_editableLevelLabels = new string[m_editableLevelNames.Length];
	    for(int i = 0; i < m_editableLevelLabels.Length; i++) {
		    if(m_editableTutorialNames.Contains(m_editableLevelNames[i])) {
			    m_editableLevelLabels[i] = "<T> " + m_editableLevelNames[i];
		    } else {
			    m_editableLevelLabels[i] = m_editableLevelNames[i];
		    }
	    }
    }

    //-------------------------------------------------------------------------
    private void ShowMainLevels(bool reload)
    {
		m_editableLevels = false;
		if(reload) {
			ReloadMainLevels();
		}
    }

    //-------------------------------------------------------------------------
    void ReloadMainLevels()
    {
        // Main boards come from a BoardDataAsset held in the BoardDataFile field and used through
        // the same calls as the editable source.
        m_boardDataFileMain = new BoardDataAsset(m_type, m_kind);

	    // load level names
	    m_mainLevelNames = m_boardDataFileMain.GetSavedLevelNamesArray();
	    Array.Sort(m_mainLevelNames);

		m_mainTutorialNames = m_boardDataFileMain.GetSavedTutorialNamesSet();

	    m_mainLevelLabels = new string[m_mainLevelNames.Length];
	    for(int i = 0; i < m_mainLevelLabels.Length; i++) {
		    if(m_mainTutorialNames.Contains(m_mainLevelNames[i])) {
			    m_mainLevelLabels[i] = "<T> " + m_mainLevelNames[i];
		    } else {
			    m_mainLevelLabels[i] = m_mainLevelNames[i];
		    }
	    }
    }

    //-------------------------------------------------------------------------
    private void GoToMainMenu() {
        MenuController.instance.ShowMainMenu();
	}
	
    //-------------------------------------------------------------------------
    private void GoToGame() {
        MenuController.instance.ShowGame(false, false);
	}
	
	//-------------------------------------------------------------------------
    private void GoToEditor() {
        MenuController.instance.ShowEditor(false);
	}
}
