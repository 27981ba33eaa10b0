/*
 * Switches between the main menu, level menu, map, game, shop and editor screens, and gives access
 * to the scene's UI panels through a tag-found singleton. Awake caches the tagged containers and
 * named UI panels and hides the dialogs. Start loads saved settings, starts the intro music timer
 * and opens the map. ShowScreen activates the container and UI panel of one screen, notifies the
 * map when it is left and commits the backup when game or shop is left. Update sends Escape to the
 * topmost visible dialog or else to the current screen, and ends the intro music once its deadline
 * passes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MenuController : MonoBehaviour 
{
	public const float MUSIC_INTRO_DURATION_SEC = 10; 

	static MenuController m_instance;

	public enum screen
	{
		None,
		MainMenu,
		LevelMenu,
		Map,
		Game,
		Shop,
		GameEditor,
	}

	/// <summary>
	/// This starts as None, the first enum value, so the first ShowScreen call always goes through.
	/// </summary>
	screen m_screen;

	MusicManager m_musicManager;

	GameObject m_mainLight;
	GameObject m_mainMenuContainer;
	GameObject m_levelMenuContainer;
	GameObject m_mapContainer;
	GameObject m_gameContainer;
	GameObject m_shopContainer;
	GameObject m_editorContainer;
	GameObject m_currentScreenContainer;

	dfControl m_dfMainMenu;
	dfControl m_dfLevelsMenu;
	dfControl m_dfShop;
	dfControl m_dfMapMenu;
	dfControl m_dfGame;
	dfControl m_dfOptions;
	dfControl m_dfBuy;
	dfControl m_dfFriends;
	dfControl m_dfRegularGift;
	dfControl m_dfToolTip;
	dfControl m_dfPanelFader;
	DFPanelFader m_fader;
	dfLabel m_dfFPSLabel;
	dfLabel m_dfDebugLabel;
	
	InAppOpenIAB m_inApp;
	/// <summary>
	/// A value of -1 means no intro deadline is pending; a positive value is the Time.time at which
	/// intro music gives way to game music.
	/// </summary>
	float m_stopIntroTime = -1;


	//------------------------------------------------------------------------
	// Singleton
	//------------------------------------------------------------------------
	public static MenuController instance {
		// The controller is looked up by tag on first use and cached. The property returns null
		// while no tagged object exists, and it retries on the next access.
		get{ 
			if( m_instance == null )
	        {
				GameObject go = GameObject.FindWithTag("MenuController");
				m_instance = go == null ? null : go.GetComponent<MenuController> ();
	        }
	        return m_instance;
		}
	}

	//------------------------------------------------------------------------
	// MonoBehavior
	//------------------------------------------------------------------------
	void Awake()
	{
		m_inApp = GetComponent<InAppOpenIAB>();

		m_mainLight = GameObject.FindWithTag("MainLight");
		m_musicManager = GameObject.FindWithTag("AudioMusic").GetComponent<MusicManager>();
		
		m_mainMenuContainer = GameObject.FindWithTag("MainMenuContainer");
		m_levelMenuContainer = GameObject.FindWithTag("LevelMenuContainer");
		m_gameContainer = GameObject.FindWithTag("GameContainer");
		m_shopContainer = GameObject.FindWithTag("ShopContainer");
		m_editorContainer = GameObject.FindWithTag("EditorContainer");
		m_mapContainer = GameObject.FindWithTag("MapContainer");

		SetSetupDir ();

		// CommonSpace is initialised in Awake so that it is ready before Start calls Init and
		// sends the game log.
		CommonSpace.instance.Init ();

		m_dfMainMenu = GameObject.Find("UI Root/MainMenu").GetComponent<dfControl>();
		m_dfLevelsMenu = GameObject.Find("UI Root/LevelsMenu").GetComponent<dfControl>();
		m_dfShop = GameObject.Find("UI Root/Shop").GetComponent<dfControl>();
		m_dfMapMenu = GameObject.Find("UI Root/MapMenu").GetComponent<dfControl>();
		m_dfGame = GameObject.Find("UI Root/Game").GetComponent<dfControl>();
		m_dfOptions = GameObject.Find ("UI Root/Options").GetComponent<dfPanel> ();
		m_dfBuy = GameObject.Find ("UI Root/Buy").GetComponent<dfPanel> ();
		m_dfFriends = GameObject.Find ("UI Root/Friends").GetComponent<dfPanel> ();
		m_dfRegularGift = GameObject.Find ("UI Root/RegularGift").GetComponent<dfPanel> ();
		m_dfToolTip = GameObject.Find ("UI Root/ToolTip").GetComponent<dfPanel> ();
		m_dfPanelFader = GameObject.Find ("UI Root/PanelFader").GetComponent<dfPanel> ();
		m_fader = m_dfPanelFader.GetComponent<DFPanelFader> ();
		m_dfFPSLabel = GameObject.Find ("UI Root/LabelFPS").GetComponent<dfLabel> ();
		m_dfDebugLabel = GameObject.Find ("UI Root/LabelDebug").GetComponent<dfLabel> ();

		// Dialogs start hidden so that the Escape chain and IsDialogOnScreen see no open dialog.
		m_dfOptions.Hide ();
		m_dfBuy.Hide ();
		m_dfFriends.Hide ();
		m_dfToolTip.Hide ();
		m_dfRegularGift.Hide ();
	}

	void Start()
	{
		if (!Settings.instance.isSetup3)
		{
			// production key
			String GameAnaliticsGameKey = "YOUR_GAME_KEY";
			String GameAnaliticsSecretKey = "YOUR_SECRET_KEY";
			// test key
			String GameAnaliticsEventKeyTest = "YOUR_TEST_GAME_KEY";

			GA.SettingsGA.SetKeys (GameAnaliticsSecretKey, GameAnaliticsEventKeyTest);
		}

		GA.SettingsGA.Build = "3.2.1";

		Init ();

		CommonSpace.instance.gameLog.Send ();

		// For example, if Start runs at Time.time 2, the intro ends at 12.
		m_stopIntroTime = Time.time + MUSIC_INTRO_DURATION_SEC;

		// Coming from None, this passes every check in ShowScreen and activates the map.
		ShowMap ();
		m_inApp.ConsumeProducts ();

		Backup.instance.DeleteUnusedKeys ();
		UpdateDeferredTransactions ();

	}

	void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			// Escape is ignored while the fader is mid-transition.
			if (m_fader.isTransition)
				return;

			// The order of the checks sets priority: regular gift, then tooltip, options, buy and
			// friends. Each press reaches only one handler, and on the None and GameEditor screens
			// no screen handler is called.
			if( m_dfRegularGift.IsVisible )
				m_dfRegularGift.GetComponent<DFRegularGift> ().OnKeyEscape ();
			else if ( m_dfToolTip.IsVisible )
				m_dfToolTip.GetComponent<DFToolTip> ().OnKeyEscape ();
			else if( m_dfOptions.IsVisible )
				m_dfOptions.GetComponent<DFOptions>().OnKeyEscape();
			else if( m_dfBuy.IsVisible )
				m_dfBuy.GetComponent<DFBuy>().OnKeyEscape();
			else if( m_dfFriends.IsVisible )
				m_dfFriends.GetComponent<DFFriends>().OnKeyEscape();
			else
			{
				switch(m_screen)
				{
				case screen.Game:
					m_dfGame.GetComponent<DFGameEvents>().OnKeyEscape();
					break;
				case screen.Map:
					m_dfMapMenu.GetComponent<DFMapEvents>().OnKeyEscape();
					break;
				case screen.Shop:
					m_dfShop.GetComponent<ShopEvents>().OnKeyEscape();
					break;
				case screen.LevelMenu:
					m_dfLevelsMenu.GetComponent<DFLevelsMenuEvents>().OnKeyEscape();
					break;
				case screen.MainMenu:
					m_dfMainMenu.GetComponent<MainMenuEvents>().OnKeyEscape();
					break;
				}
			}
		} 

		// The deadline is reset so this fires only once. It moves music from Intro to Game only;
		// any other state is left alone.
		if (m_stopIntroTime > 0 && Time.time > m_stopIntroTime)
		{
			m_stopIntroTime = -1;
			if (m_musicManager.state == MusicState.Intro)
				m_musicManager.state = MusicState.Game;
		}
	}

	//------------------------------------------------------------------------
	// Private
	//------------------------------------------------------------------------
	void SetSetupDir()
	{
	}

	void Init()
	{
		// save install date
		if (!Settings.isFullVersion && Backup.instance.regDate == DateTime.MinValue) 
		{
			Backup.instance.regDate = DateTime.Today;

			CommonSpace.instance.backOffice.GameAnaliticsInstall();
		}

		CommonSpace.instance.levelsRubySystem.LoadMaxRubies ();
		CommonSpace.instance.levelsRubySystem.Init ();

		// save game type "strict" -> "tutorial"
		Settings.instance.isStrictFigures = Backup.instance.strictFigures;
		Settings.instance.isEarlyTutorialPath = Backup.instance.earlyTutorialPath;

		// The saved sound flag is inverted into a mute flag.
		CommonSpace.instance.isSoundMuted = !Backup.instance.sound;

		UpdateFPSLabel ();
	}

	void OnApplicationPause(bool pauseStatus) 
	{
		// The backup is committed when the app is paused, and a regular gift may be offered when
		// it resumes.
		if (pauseStatus) 
			Backup.instance.Commit ();
		else
		{
			CommonSpace.instance.regularGifts.TryPresentRegularGift();
		}
	}

	void MusicGameAfterIntro()
	{
		// Game music is set once the intro deadline is cleared or when music is already in a state
		// other than Intro. While the deadline is pending, intro music keeps playing; for example,
		// navigating at 5 s with a deadline of 12 leaves Intro. A Win or Loose state is switched
		// to Game here.
		if (m_stopIntroTime <= 0 || m_musicManager.state != MusicState.Intro)
			m_musicManager.state = MusicState.Game;
	}

	//========================================================================
	// Public
	//========================================================================
	public void ShowMainMenu()
	{
		MusicGameAfterIntro ();
		ShowScreen (screen.MainMenu);
		Beep ();
	}

	public void ShowLevelMenu()
	{
		MusicGameAfterIntro ();
		ShowScreen (screen.LevelMenu);
		Beep ();

		// Editable boards are reloaded only when flagged, and the flag is then cleared.
		if (CommonSpace.instance.editableLevelsChanged) 
		{
			ReloadAdditionalBoards ();
			CommonSpace.instance.editableLevelsChanged = false;
		}
	}
	
	void ReloadAdditionalBoards()
	{
		DFLevelsMenuEvents levelsMenuEvents = m_dfLevelsMenu.GetComponent<DFLevelsMenuEvents>();
		levelsMenuEvents.UpdateEditableLevels ();
	}

	public void ShowMap()
	{
		// Unused assets are released before the map opens, and again before the game opens.
		Resources.UnloadUnusedAssets ();

		MusicGameAfterIntro ();
		ShowScreen (screen.Map);

		MapController mapController = m_mapContainer.GetComponentInChildren<MapController>();
		mapController.OnShowMap ();

		DFPanelRubies panelRubies = m_dfMapMenu.GetComponentInChildren<DFPanelRubies>();
		panelRubies.Show (CommonSpace.instance.levelsRubySystem);

		Beep ();
	}

	public void UpdateMap()
	{
		if (isMapScreen) 
		{
			MapController mapController = m_mapContainer.GetComponentInChildren<MapController>();
			mapController.UpdateMap ();
		}
	}

	public void ShowGame(bool startNew, bool isMapGame)
	{
		Resources.UnloadUnusedAssets ();

		MusicGameAfterIntro ();
		ShowScreen (screen.Game);

		// A new game goes through GameState.START. Returning to a game commits the backup first
		// and then restores the game.
		if (startNew)
			StartNewGame (isMapGame);
		else
		{
			Backup.instance.Commit();
			ReturnToGame (isMapGame);
			Beep ();
		}

		// The bar's titles and buttons follow the full version and the game just set up.
		DFBottomBar bottomBar = m_dfGame.GetComponentInChildren<DFBottomBar>();
		bottomBar.UpdateVisibilityAndTitles ();
	}

	public void ShowShop(bool isMapGame)
	{
		MusicGameAfterIntro ();
		ShowScreen (screen.Shop);
		m_dfShop.GetComponent<ShopEvents>().isMapGame = isMapGame;
		Beep ();
	}

	public void ShowEditor(bool editCurrent)
	{
		MusicGameAfterIntro ();
		ShowScreen (screen.GameEditor);
		Beep ();

		if (editCurrent) 
		{
			EditCurrentBoard ();
		}
	}
	
	void EditCurrentBoard()
	{
		GameObject gameController = GameObject.FindWithTag("EditorController");
		EditorController editorController = gameController.GetComponent<EditorController>();
		editorController.EditCurrentBoard ();
	}
	
	void StartNewGame(bool isMapGame)
	{
		MusicGameAfterIntro ();
		
		GameObject gameController = GameObject.FindWithTag("GameController");
		GameController gameComponent = gameController.GetComponent<GameController>();
		gameComponent.isMapGame = isMapGame;
		gameComponent.state = GameState.START;
		gameComponent.OnBeforeStart();
	}
	
	void ReturnToGame(bool isMapGame)
	{
		MusicGameAfterIntro ();
		
		GameObject gameController = GameObject.FindWithTag("GameController");
		GameController gameComponent = gameController.GetComponent<GameController>();
		gameComponent.isMapGame = isMapGame;
		Settings.instance.ReturnToGame(isMapGame);
		gameComponent.OnReturnToGame();
	}
	
	//========================================================================
	// Show/hide screens
	//========================================================================
	public void ShowScreen(screen current)
	{
		// Re-showing the current screen skips the hide and commit steps, but callers such as
		// ShowMap still run their own steps after this call.
		if (m_screen == current)
			return;

		if (m_screen == screen.Map) 
		{
			MapController mapController = m_mapContainer.GetComponentInChildren<MapController>();
			mapController.OnHideMap ();
		}

		if (m_screen == screen.Game || m_screen == screen.Shop) 
		{
			Backup.instance.Commit();
		}
		
		// The main light is off only on the map screen.
		m_mainLight.SetActive (current != screen.Map);
		
		// m_screen is updated before the SetActive calls because each of them compares against the
		// new screen.
		m_screen = current;
		m_mainMenuContainer.SetActive (m_screen == screen.MainMenu);
		m_levelMenuContainer.SetActive (m_screen == screen.LevelMenu);
		m_mapContainer.SetActive (m_screen == screen.Map);
		m_gameContainer.SetActive (m_screen == screen.Game);
		m_shopContainer.SetActive (m_screen == screen.Shop);
		m_editorContainer.SetActive (m_screen == screen.GameEditor);

		m_dfMainMenu.IsVisible = m_screen == screen.MainMenu;
		m_dfLevelsMenu.IsVisible = m_screen == screen.LevelMenu;
		m_dfShop.IsVisible = m_screen == screen.Shop;
		m_dfMapMenu.IsVisible = m_screen == screen.Map;
		m_dfGame.IsVisible = m_screen == screen.Game;

		UpdateCurrentScreenContainer ();
	}

	void UpdateCurrentScreenContainer()
	{
		m_currentScreenContainer = null;
		// The first active container in this order is reported; with None, every container is
		// inactive and the result is null.
		GameObject[] list = new GameObject[] { m_mainMenuContainer, m_levelMenuContainer, m_mapContainer, m_gameContainer, m_shopContainer, m_editorContainer };
		foreach( GameObject go in list )
		{
			if( go.activeSelf )
			{
				m_currentScreenContainer = go;
				break;
			}
		}
	}
	
	public GameObject currentScreenContainer
	{
		get{ return m_currentScreenContainer; }
	}

	public InAppOpenIAB inApp
	{
		get{ return m_inApp; }
	}

	public bool isGameScreen
	{
		get{ return m_screen == screen.Game; }
	}

	public bool isMapScreen
	{
		get{ return m_screen == screen.Map; }
	}
	
	public void Beep()
	{
		CommonSpace.instance.audioSound.Beep ();
	}
	
	public void Quit()
	{
		// Switching to None deactivates every container, hides the map or commits game/shop state
		// as needed, and then the backup is committed again before quitting.
		ShowScreen (screen.None);
		Backup.instance.Commit ();
		Application.Quit ();
	}

	public dfControl dfMainMenu
	{
		get{ return m_dfMainMenu; }
	}

	public dfControl dfLevelsMenu
	{
		get{ return m_dfLevelsMenu; }
	}

	public dfControl dfShop
	{
		get{ return m_dfShop; }
	}

	public dfControl dfMapMenu
	{
		get{ return m_dfMapMenu; }
	}

	public dfControl dfGame
	{
		get{ return m_dfGame; }
	}

	public dfControl dfPanelFader
	{
		get{ return m_dfPanelFader; }
	}

	public dfControl dfOptions
	{
		get{ return m_dfOptions; }
	}

	public dfControl dfBuy
	{
		get{ return m_dfBuy; }
	}

	public dfControl dfFriends
	{
		get{ return m_dfFriends; }
	}

	public dfControl dfToolTip
	{
		get{ return m_dfToolTip; }
	}

	public dfControl dfRegularGift
	{
		get{ return m_dfRegularGift; }
	}

	public DFPanelFader fader
	{
		get{ return m_fader; }
	}

	public dfLabel dfDebugLabel
	{
		get{ return m_dfDebugLabel; }
	}
	
	public bool IsNotAllowDialog()
	{
		// Dialogs are refused during a fader transition, while any dialog is open, or when the
		// game UI forbids them.
		return m_fader.isTransition || IsDialogOnScreen () || m_dfGame.GetComponent<DFGameEvents> ().IsNotAllowDialog ();
	}

	public bool IsDialogOnScreen()
	{
		// The tooltip is not counted here, although HideDialogs closes it.
		return m_dfBuy.IsVisible || m_dfOptions.IsVisible || m_dfFriends.IsVisible || m_dfRegularGift.IsVisible;
	}

	public void HideDialogs()
	{
		if( m_dfBuy.IsVisible )
			m_dfBuy.GetComponent<DFBuy>().Hide();
		
		if( m_dfOptions.IsVisible )
			m_dfOptions.GetComponent<DFOptions>().Hide();

		if( m_dfFriends.IsVisible )
			m_dfFriends.GetComponent<DFFriends>().Hide();

		if( m_dfToolTip.IsVisible )
			m_dfToolTip.GetComponent<DFToolTip>().Hide();

		if( m_dfRegularGift.IsVisible )
			m_dfRegularGift.GetComponent<DFRegularGift>().Hide();
	}

	public void UpdateFPSLabel()
	{
		// The FPS and debug labels, and the FPS counter component, are active only in the full
		// version.
		m_dfFPSLabel.IsVisible = Settings.isFullVersion;
		m_dfFPSLabel.GetComponent<DFFPSLabel> ().enabled  = Settings.isFullVersion;

		m_dfDebugLabel.IsVisible = Settings.isFullVersion;
	}

	void UpdateDeferredTransactions()
	{
	}

	void ApplySKUs(IEnumerable<string> skuList)
	{
		// A level of 0 means no analytics event is sent below; a level is read only in the player
		// version, and only on the map or game screen.
		int level = 0;
		if (Settings.isPlayerVersion) 
		{
			if (isMapScreen) 
				level = CommonSpace.instance.mapModel.GetCurrentLevelNum ();
			else if (isGameScreen)
				level = CommonSpace.instance.gameController.levelNum;
		}

		foreach (string sku in skuList) 
		{
			// SKUs that fail validation are skipped without effect.
			if( ProductSKU.IsValid(sku) )
			{
				bool isLife, isHint;
				InventoryType 	inventoryType;
				int				count;
				
				// A life SKU goes to the lives system; every other SKU is added to the inventory
				// and saved.
				ProductSKU.SKUToType( sku, out isLife, out isHint, out inventoryType, out count );

				if( isLife )
				{
					LivesSystem livesSystem = GameObject.FindWithTag("LivesSystem").GetComponent<LivesSystem>();
					livesSystem.AddBoughtLife( count );
				} else
				{
					Inventory.instance.AddAndSave( inventoryType, count, true );
				}

				if (Settings.isPlayerVersion && level > 0) 
				{
					// An analytics failure is logged and does not stop the loop; the purchase has
					// already been applied above.
					try
					{
						// A hint takes priority over a life, and anything else counts as an
						// inventory purchase.
						GameState state = isHint ? GameState.BUY_MOVES : isLife ? GameState.BUY_LIFE : GameState.BUY_INVENTORY;
						CommonSpace.instance.backOffice.GameAnalytics (state, level, (int)inventoryType, 0, 0, false, false);

					} catch (System.Exception ex)
					{
						Debug.LogException (ex);
					}
				}
			}
		}
	}
}
