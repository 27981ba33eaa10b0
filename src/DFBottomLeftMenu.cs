/*
 * Drives a pop-up menu in which the menu button toggles an animated submenu (the background sprite
 * and its children) through MenuAnimator. Submenu items mute music or sound, exit or give up, and,
 * in full-version game screens, open developer options or the editor, restart, or win instantly.
 * Any left mouse release schedules HideMenu 0.1 s later. Each item handler first calls
 * CancelInvoke so that this pending hide cannot undo its own click, and ignores input while the
 * animator is running. Checkbox states are synced from the audio state each time the submenu
 * appears.
 */
using UnityEngine;

public class DFBottomLeftMenu : MonoBehaviour
{
    private const string ButtonMenu = "ButtonMenu";
    private const string ButtonExit = "ButtonExit";
	private const string SpriteBg = "SpriteBg";
    private const string CheckboxMusic = "CheckboxMusic";
    private const string CheckboxSound = "CheckboxSound";
    private const string ButtonDev = "ButtonDev";
    private const string ButtonEdit = "ButtonEdit";
    private const string ButtonRestart = "ButtonRestart"; 
    private const string ButtonPass = "ButtonPass";

	private dfPanel m_panel;
	private dfSprite m_spriteBg;
    private dfButton m_buttonMenu;
    private dfButton m_buttonExit;
    /// <summary>
    /// A checked box means muted, so its state is the inverse of the music or sound "enabled"
    /// flags.
    /// </summary>
    private dfCheckbox m_checkboxNoMusic;
    private dfCheckbox m_checkboxNoSound;
    private dfButton m_buttonDev;
    private dfButton m_buttonEdit;
    private dfButton m_buttonRestart;
    private dfButton m_buttonPass;

    private MusicManager        m_musicManager;
    private MenuAnimator        m_menuAnimator;
	
	/// <summary>
	/// The submenu background and the four developer buttons start hidden. The animator captures
	/// the background's current scale as the size to restore when the menu opens.
	/// </summary>
	void Start () 
	{
        m_musicManager = GameObject.FindWithTag("AudioMusic").GetComponent<MusicManager>();

        m_panel = GetComponent<dfPanel>();
		m_spriteBg = m_panel.Find<dfSprite>(SpriteBg);
		m_spriteBg.Hide();
        m_buttonMenu = m_panel.Find<dfButton>(ButtonMenu);
        m_buttonExit = m_panel.Find<dfButton>(ButtonExit);

        m_buttonDev = m_panel.Find<dfButton>(ButtonDev);
        m_buttonDev.Hide();
        m_buttonEdit = m_panel.Find<dfButton>(ButtonEdit);
        m_buttonEdit.Hide();
        m_buttonRestart = m_panel.Find<dfButton>(ButtonRestart);
        m_buttonRestart.Hide();
        m_buttonPass = m_panel.Find<dfButton>(ButtonPass);
        m_buttonPass.Hide();

        m_buttonMenu.Click += OnMenuClick;
        m_buttonExit.Click += OnExitClick;

        m_buttonDev.Click += OnDevClick;
        m_buttonEdit.Click += OnEditClick;
        m_buttonRestart.Click += OnRestartClick;
        m_buttonPass.Click += OnPassClick;

        m_panel.IsVisibleChanged += HandleIsMenuVisibleChanged;
        m_spriteBg.IsVisibleChanged += HandleIsSubmenuVisibleChanged;

        m_menuAnimator = new MenuAnimator(m_spriteBg);
	}

    void Update()
    {
        // A release anywhere, including on a menu item, schedules a delayed hide. The 0.1 s delay
        // leaves time for click and visibility handlers to cancel it with CancelInvoke.
        if (Input.GetMouseButtonUp(0))
        {
            Invoke("HideMenu", 0.1f);
        }
    }
	
	/// <summary>
	/// When the whole panel is hidden, the submenu is snapped shut with no animation, so the
	/// animator's isShown flag matches what is on screen.
	/// </summary>
	private void HandleIsMenuVisibleChanged(dfControl control, bool value)
	{
        if(value == false)
            m_menuAnimator.HideMenuInstantly();
	}
    /// <summary>
    /// The checkboxes are found and subscribed on first use only; the null checks stop repeated
    /// shows from adding duplicate handlers.
    /// </summary>
    private void InitCheckboxes()
    {
        if (m_checkboxNoMusic == null)
        {
            m_checkboxNoMusic = m_panel.Find<dfCheckbox>(CheckboxMusic);
            m_checkboxNoMusic.CheckChanged += HandleNoMusicCheckChanged;
        }
        if (m_checkboxNoSound == null)
        {
            m_checkboxNoSound = m_panel.Find<dfCheckbox>(CheckboxSound);
            m_checkboxNoSound.CheckChanged += HandleNoSoundCheckChanged;
        }
        // ShowAnimated sets isAnimating before it shows the sprite. If these assignments raise
        // CheckChanged, the handlers therefore return early and don't change audio.
        m_checkboxNoMusic.IsChecked = ! m_musicManager.isMusic;
        m_checkboxNoSound.IsChecked = CommonSpace.instance.isSoundMuted;
    }
	private void HandleIsSubmenuVisibleChanged(dfControl control, bool value)
	{
        CancelInvoke();
		if(value)
		{
            InitCheckboxes();

            // Dev, Restart and Pass need both the full version and the game screen. Edit also
            // needs allowEdit in the current game data, chosen by whether the game is a map game.
            bool visible = Settings.isFullVersion && MenuController.instance.isGameScreen;
            m_buttonDev.IsVisible = visible;
            m_buttonEdit.IsVisible = visible && Settings.instance.GetGameData(CommonSpace.instance.gameController.isMapGame).allowEdit;
            m_buttonRestart.IsVisible = visible;
            m_buttonPass.IsVisible = visible;
		}
	}
	
    private void HandleNoSoundCheckChanged(dfControl control, bool value)
    {
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        CommonSpace.instance.audioSound.Click();
        // The checkbox value means muted, while Backup stores sound enabled, hence the negation.
        CommonSpace.instance.isSoundMuted = value;
        Backup.instance.sound = ! value;
    }
    private void HandleNoMusicCheckChanged(dfControl control, bool value)
    {
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        CommonSpace.instance.audioSound.Click();
        // Unchecked means music on. The manager's flag is written first and then copied to Backup.
        m_musicManager.isMusic = ! value;
        Backup.instance.music = m_musicManager.isMusic;
    }

	private void OnExitClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
        Exit();
	}
    public void OnKeyEscape()
    {
        Exit();
    }
    /// <summary>
    /// Exit is shared by the Exit button and the escape key. On the map it opens the exit window.
    /// In a game it asks to give up if the controller reports IsGiveUp, and otherwise fades back to
    /// the map. On any other screen it does nothing.
    /// </summary>
    private void Exit()
    {
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        if (MenuController.instance.isMapScreen)
        {
            HideMenu();
            MenuController.instance.dfMapMenu.GetComponent<DFMapEvents>().ShowExitWindow();
        }
        else if (MenuController.instance.isGameScreen)
        {
            HideMenu();
            if (CommonSpace.instance.gameController.IsGiveUp())
            {
                ShowGiveUp();
            }
            else
            {
                GoToMap();
            }
        }
    }
    private void OnDevClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        HideMenu();
        // Options open only if MenuController does not currently forbid a dialog.
        if(!MenuController.instance.IsNotAllowDialog())
            MenuController.instance.dfOptions.Show();
    }
    private void OnEditClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        HideMenu();
        if (MenuController.instance.isGameScreen)
        {
            MenuController.instance.ShowEditor(true);
        }
    }
    private void OnRestartClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        HideMenu();
        if (MenuController.instance.isGameScreen)
        {
            CommonSpace.instance.gameController.RestartCurrentBoard();
        }
    }
    private void OnPassClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        HideMenu();
        if (MenuController.instance.isGameScreen)
        {
            CommonSpace.instance.gameController.InstantWin();
        }
    }

    private void ShowGiveUp()
    {
        CommonSpace.instance.gameController.gameEvents.ShowGiveUp();
    }
    private void GoToMap()
    {
        HideWizardAvatar();
        // The screen switch runs in PrivateShowMap, the fade-out completion callback, so the
        // change happens while the screen is dark.
        MenuController.instance.fader.FadeOut(PrivateShowMap);
    }
    /// <summary>
    /// In player builds, leaving a board deletes the saved game and finishes the board in map data,
    /// and a tutorial also sends a TUTOR_EXIT analytics event. The map or levels menu is shown in
    /// every build.
    /// </summary>
    private void PrivateShowMap()
    {
        CommonSpace.instance.gameController.gameEvents.HideSubInventory();
        if (Settings.isPlayerVersion)
        {
            CommonSpace.instance.gameController.DeleteSavedGame();
            Settings.instance.mapGameData.FinishBoard();

            if (CommonSpace.instance.gameController.isTutorial)
            {
                CommonSpace.instance.backOffice.GameAnalytics(
                    GameState.TUTOR_EXIT, 
                    CommonSpace.instance.gameController.levelNum, 0, 0, 0.0f, false, 
                    CommonSpace.instance.gameController.isTrueTutorial);
            }
        }
        CommonSpace.instance.gameController.ShowMapOrLevelsMenu();
    }
    private void HideWizardAvatar()
    {
        CommonSpace.instance.gameController.HideWizardAvatar();
    }

	private void OnMenuClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
        m_menuAnimator.ToggleMenu();
	}
    /// <summary>
    /// Nothing happens if the menu is already closed, so the delayed call from Update is harmless
    /// when the menu was never opened.
    /// </summary>
    private void HideMenu()
    {
        if (! m_menuAnimator.isShown) return;
        m_menuAnimator.HideAnimated();
    }
}
