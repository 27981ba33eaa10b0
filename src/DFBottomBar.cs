/*
 * Drives a bottom bar with six game buttons and an info label on a dfPanel. Start finds the label
 * and the buttons by child name under a "PanelButtons" sub-panel, wires each button's Click to a
 * handler, then sets titles and visibility from Settings and the game controller. Handlers mostly
 * read or set CommonSpace.instance.gameController.state. Actions that leave the board are passed
 * to the menu fader's FadeOut as callbacks, so they run after the fade and are skipped while a
 * fade is already running. Start must run before any public method, since every field is assigned
 * there.
 */
using UnityEngine;
using System;
using System.Linq;

public class DFBottomBar : MonoBehaviour
{
	private const string LabelInfo = "LabelInfo";

	private const string PanelButtons = "PanelButtons";

	private const string ButtonBack = "ButtonBack";
	
	private const string ButtonEdit = "ButtonEdit";

	private const string ButtonHelp = "ButtonHelp";

	private const string ButtonPlay = "ButtonPlay";

	private const string ButtonShop = "ButtonShop";

	private const string ButtonOptions = "ButtonOptions";

	private DFGameEvents m_gameEvents;

	private dfPanel m_panel;

	private dfLabel m_labelInfo;

	private dfButton m_buttonBack;

	private dfButton m_buttonEdit;

	private dfButton m_buttonHelp;

	private dfButton m_buttonPlay;

	private dfButton m_buttonShop;

	private dfButton m_buttonOptions;

	private void Start()
	{
		m_panel = GetComponent<dfPanel>();

		// DFGameEvents is taken from the panel's parent, not from this panel, so the bar must sit
		// directly under the object that carries that component.
		m_gameEvents = m_panel.Parent.GetComponent<DFGameEvents>();

		m_labelInfo = m_panel.Find <dfLabel>(LabelInfo);

		dfPanel panelButtons = m_panel.Find <dfPanel>(PanelButtons);
		
		m_buttonBack = panelButtons.Find <dfButton>(ButtonBack);

		m_buttonEdit = panelButtons.Find <dfButton>(ButtonEdit);

		m_buttonHelp = panelButtons.Find <dfButton>(ButtonHelp);

		m_buttonPlay = panelButtons.Find <dfButton>(ButtonPlay);

		m_buttonShop = panelButtons.Find <dfButton>(ButtonShop);

		m_buttonOptions = panelButtons.Find <dfButton>(ButtonOptions);

		m_buttonBack.Click += ButtonBackClick;

		m_buttonEdit.Click += ButtonEditClick;

		m_buttonHelp.Click += ButtonHelpClick;

		m_buttonPlay.Click += ButtonPlayClick;

		m_buttonShop.Click += ButtonShopClick;

		m_buttonOptions.Click += ButtonOptionsClick;

		// Titles depend on Settings and on whether the current game is a map game, so they can
		// only be set once all buttons have been found.
		UpdateVisibilityAndTitles();
	}

	private void ButtonBackClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		BackMapGiveUp();
	}

	private void ButtonEditClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		m_gameEvents.HideSubInventory();
		GoToEditor();
	}
	
	private void ButtonHelpClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// A click during an active fade is dropped, so a second FadeOut with its RestartBoard
		// callback is never started.
		if (MenuController.instance.fader.isTransition) 
		{
			return;
		}

		// In the full version this button is titled "Restart" and restarts the board. Otherwise it
		// is titled "Help", and the click does nothing here.
		if (Settings.isFullVersion) 
		{
			m_gameEvents.HideSubInventory();
			MenuController.instance.fader.FadeOut(new System.Action(RestartBoard));
		}
	}

	private void ButtonPlayClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// Help mode starts only from PLAYER_IDLE, and clicks in any other state are ignored.
		// Because the state is now HELP, ShowInfo shows the help prompt.
		if (CommonSpace.instance.gameController.state == GameState.PLAYER_IDLE) 
		{
			CommonSpace.instance.gameController.state = GameState.HELP;

			m_gameEvents.ResetHelp();

			ShowInfo();
		}
	}

	private void ButtonOptionsClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (MenuController.instance.IsNotAllowDialog()) 
		{
			return;
		}

		MenuController.instance.dfOptions.Show();
	}

	public void UpdateButtonPlayTitle()
	{
		m_buttonPlay.Text = "?";
	}

	private bool IsGiveUp()
	{
		return CommonSpace.instance.gameController.IsGiveUp();
	}

	public void UpdateButtonBackTitle()
	{
		// Give-up takes priority: a map game in a give-up situation still shows "Give up".
		// Otherwise a map game shows "MAP" and any other game shows "Back".
		string title = IsGiveUp() ? "Give up" 
									: CommonSpace.instance.gameController.isMapGame ? "MAP" 
																					: "Back";
		m_buttonBack.Text = title;
	}

	private void ButtonShopClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		m_gameEvents.HideSubInventory();
		
		GoToShop();
	}

	public void Show()
	{
		m_panel.IsVisible = true;
	}

	public void ShowInfo()
	{
		string info = null;

		if (CommonSpace.instance.gameController.state == GameState.HELP) 
		{
			// A helpClicks value of zero means no item has been clicked yet in help mode, so the
			// first prompt asks for a click on an item. After that, the prompt tells the player
			// how to continue.
			info = (m_gameEvents.helpClicks == 0) ? "Click on some item to get help" : "Click somewhere to continue playing";
		}
		else
		{
			BoardData boardData = CommonSpace.instance.gameController.boardData;

			// For example, in the full version, kind string "Classic", name "B1", 5 colors and 3
			// added give "Classic: B1\n[c:5, add:3]". Other versions get an empty label.
			info = Settings.isFullVersion ? string.Concat(boardData.typeKindString,
														  ": ", 
														  boardData.name,
														  "\n[c:",
														  boardData.parameters.numColors,
														  ", add:",
														  boardData.parameters.numAddNew,
														 "]") : string.Empty;
		}

		m_labelInfo.Text = info;
	}

	public void UpdateVisibilityAndTitles()
	{
		m_buttonHelp.Text = Settings.isFullVersion ? "Restart" : "Help";
		
		m_buttonPlay.Text = "?";
		
		m_buttonShop.IsVisible = Settings.isFullVersion;
		
		// Edit appears only in the full version, and only when the game data for the current mode
		// (map or not) allows editing.
		m_buttonEdit.IsVisible = Settings.isFullVersion && (Settings.instance.GetGameData(CommonSpace.instance.gameController.isMapGame).allowEdit);

		UpdateButtonBackTitle();
	}

	public void BackMapGiveUp()
	{
		if (MenuController.instance.fader.isTransition) 
		{
			return;
		}
		
		// The map is shown inside the fade-out callback, so the board is left only after the fade.
		MenuController.instance.fader.FadeOut(new System.Action(PrivateShowMap));
	}

	private void PrivateShowMap()
	{
		m_gameEvents.HideSubInventory();
		// In the player version, the saved game is deleted and the map data's FinishBoard is
		// called before the map or levels menu is shown.
		if (Settings.isPlayerVersion) {
			CommonSpace.instance.gameController.DeleteSavedGame();
			Settings.instance.mapGameData.FinishBoard();
		}

		CommonSpace.instance.gameController.ShowMapOrLevelsMenu();
	}

	/// <summary>
	/// Reverses EnterGameInfoState, except that GAME_INFO_PLAYER_IDLE returns to PLAYER_IDLE_START
	/// rather than PLAYER_IDLE. Any other state is written back unchanged, and the panel is then
	/// made visible.
	/// </summary>
	public void ExitGameInfoState()
	{
		GameState state = CommonSpace.instance.gameController.state;

		switch (state)
		{
		case GameState.GAME_INFO_PLAYER_IDLE:
			state = GameState.PLAYER_IDLE_START;
			break;
		case GameState.GAME_INFO_GAME_IDLE:
			state = GameState.GAME_IDLE;
			break;
		case GameState.TUTOR_GAME_INFO_GAME_IDLE:
			state = GameState.TUTOR_GAME_IDLE;
			break;
		default:
			break;
		}

		CommonSpace.instance.gameController.state = state;

		Show();
	}

	private void RestartBoard()
	{
		// Runs as the fade-out callback of the Restart button: it deletes the save, then sets the
		// state to START.
		CommonSpace.instance.gameController.DeleteSavedGame();
		
		CommonSpace.instance.gameController.state = GameState.START;
	}
	
	private void GoToShop()
	{
		// The shop is refused during a tutorial, even in the tutorial states that IsIdleState
		// accepts.
		if (CommonSpace.instance.gameController.isTutorial || !IsIdleState()) 
		{
			return;
		}

		MenuController.instance.ShowShop(CommonSpace.instance.gameController.isMapGame);	
	}

	private void GoToEditor()
	{
		if (!IsIdleState()) 
		{
			return;
		}
		
		MenuController.instance.ShowEditor(true);	
	}

	/// <summary>
	/// Maps each idle state to its game-info counterpart and returns true only if the state
	/// actually changed. For example, PLAYER_IDLE becomes GAME_INFO_PLAYER_IDLE and returns true,
	/// while HELP is written back unchanged and returns false.
	/// </summary>
	private bool EnterGameInfoState()
	{
		GameState state = CommonSpace.instance.gameController.state;
		
		switch (state)
		{
		case GameState.PLAYER_IDLE:
			state = GameState.GAME_INFO_PLAYER_IDLE;
			break;
		case GameState.GAME_IDLE:
			state = GameState.GAME_INFO_GAME_IDLE;
			break;
		case GameState.TUTOR_GAME_IDLE:
			state = GameState.TUTOR_GAME_INFO_GAME_IDLE;
			break;
		default:
			break;
		}

		bool isChanged = CommonSpace.instance.gameController.state != state;

		CommonSpace.instance.gameController.state = state;

		return isChanged;
	}

	/// <summary>
	/// Treats as idle the three plain idle states, the tutorial info state and four tutorial
	/// selection states. GAME_INFO_PLAYER_IDLE and GAME_INFO_GAME_IDLE are not idle, so the shop
	/// and editor stay blocked in those states.
	/// </summary>
	private bool IsIdleState()
	{
		GameState state = CommonSpace.instance.gameController.state;

		return (state == GameState.PLAYER_IDLE 
				|| state == GameState.GAME_IDLE 
				|| state == GameState.TUTOR_GAME_IDLE
				|| state == GameState.TUTOR_GAME_INFO_GAME_IDLE
				|| state == GameState.TUTOR_PLAYER_SELECT_SOURCE 
				|| state == GameState.TUTOR_PLAYER_SELECT_TARGET 
				|| state == GameState.TUTOR_PLAYER_SELECT_INVENTORY
				|| state == GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET);
	}
}
