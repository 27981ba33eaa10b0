/*
 * Drives the map screen's UI panel. On Start it looks up its child controls by name, hooks the
 * code-panel and visibility events, and may start the intro. Button clicks are routed by the
 * clicked control's name through OnClick. Text or code entries can unlock the full version, reset
 * the map or replay the intro, each also resetting MapController state. The intro and the ending
 * share one page array and one paging flow: StartIntro fades in a shield panel, NextPage advances
 * through non-blank pages on each shield click, and EndIntro fades the shield out and clears the
 * m_isIntro flag, which blocks Play and re-entry while set.
 */
using UnityEngine;

public class DFMapEvents : MonoBehaviour {
	/// <summary>
	/// Resolved on every read from m_panelLives, so it can only be used after Start has assigned
	/// that field.
	/// </summary>
	public DFLivesSystem dfLivesSystem {
		get {
			return m_panelLives.GetComponent<DFLivesSystem>();
		}
	}
	/// <summary>
	/// True when the pointer is over a control other than a plain dfPanel, so hovering only a
	/// background panel counts as no component.
	/// </summary>
	public bool ComponentUnderMouse {
		get {
			return dfInputManager.ControlUnderMouse != null && !(dfInputManager.ControlUnderMouse is dfPanel);
		}
	}

	/// <summary>
	/// These are child control names. They are used both to Find controls under the root panel and
	/// to match mouseEvent.Source.name in OnClick, so they must equal the object names in the
	/// scene.
	/// </summary>
	private const string PanelLives = "PanelLives";
	private const string PanelPwd = "PanelPwd";
	private const string TextboxPwd = "TextboxPwd";
	private const string ButtonClosePwd = "ButtonClosePwd";
	private const string PanelCode = "PanelCode";
	private const string PanelEdit = "PanelEdit";
	private const string ButtonEdit = "ButtonEdit";
	private const string ButtonMap = "ButtonMap";
	private const string ButtonEditableMap = "ButtonEditableMap";
	private const string ButtonBuildMap = "ButtonBuildMap";
	private const string ButtonPlayMap = "ButtonPlayMap";
	private const string ButtonIntro = "ButtonIntro";
	private const string ButtonEnding = "ButtonEnding";
	private const string LabelXP = "LabelXP";
	private const string LabelVersion = "LabelVersion";
	private const string LabelCycle = "LabelCycle";
	private const string LabelRegGift = "LabelRegGift";
	private const string LabelSetup = "LabelSetup";
	private const string PanelBottomBarMain = "PanelBottomBarMain";
	private const string ButtonPlay = "ButtonPlay";
	private const string PanelTutorText = "PanelTutorText";
	private const string PanelIntroShield = "PanelIntroShield";
	private const string DialogBg = "DialogBg";
	private const string WindowExit = "WindowExit";
	private MusicManager m_musicManager;
	private MapController m_mapController;
	private MapGUI m_mapGUI;
	private string m_levelName;
	private string m_levelTitle;
	private dfPanel m_panel;
	private dfPanel m_panelPwd;
	private dfPanel m_panelCode;
	private dfPanel m_panelEdit;
	private dfPanel m_panelLives;
	private DFPanelTutorText m_panelTutorText;
	private dfPanel m_panelIntroShield;
	private dfPanel m_windowExit;
	private dfButton m_buttonPlay;
	private dfLabel m_labelXP;
	private dfLabel m_labelVersion;
	private dfLabel m_labelCycle;
	private dfLabel m_labelRegGift;
	//Intro
	private bool m_isIntro;
	/// <summary>
	/// Set by ShowEnding, so the shared paging flow skips map auto-rotation and the intro analytics
	/// calls.
	/// </summary>
	private bool m_isEnding;
	/// <summary>
	/// Pages of the intro or ending now playing, reloaded by each ShowIntro or ShowEnding.
	/// </summary>
	private string[] m_arrIntroText;
	/// <summary>
	/// Index of the page on screen. StartIntro sets it to -1 so that the first NextPage lands on 0.
	/// </summary>
	private int m_introPage;
	private dfPanel m_dialogBg;
	
	private void Start() {
		m_mapController = GameObject.FindWithTag("MapContainer").GetComponentInChildren<MapController>();
		m_mapGUI = GameObject.FindWithTag("MapContainer").GetComponentInChildren<MapGUI>();
		// The editor GUI stays off until ButtonMap calls ShowEditorMap(true).
		m_mapGUI.enabled = false;
		
		m_panel = GetComponent<dfPanel>();
		
		m_dialogBg = m_panel.Find<dfPanel>(DialogBg);
		m_dialogBg.Hide();
		
		m_windowExit = m_panel.Find<dfPanel>(WindowExit);
		m_windowExit.GetComponent<DFWindowExit>().SetMapController(m_mapController);
		m_windowExit.Hide();
		m_panelLives = m_panel.Find<dfPanel>(PanelLives);
		m_panelPwd = m_panel.Find<dfPanel>(PanelPwd);
		m_panelCode = m_panel.Find<dfPanel>(PanelCode);
		m_panelEdit = m_panel.Find<dfPanel>(PanelEdit);
		
		m_buttonPlay = m_panel.Find<dfButton>(ButtonPlay);
		m_buttonPlay.Text = CommonSpace.instance.translations.Get("MAP_PLAY");
		
		m_labelXP = m_panel.Find<dfLabel>(LabelXP);
		m_labelXP.Text = string.Empty;
		m_labelVersion = m_panel.Find<dfLabel>(LabelVersion);
		m_labelVersion.Text = string.Empty;
		m_labelCycle = m_panelEdit.Find<dfLabel>(LabelCycle);
		m_labelRegGift = m_panelEdit.Find<dfLabel>(LabelRegGift);
		
		m_panelIntroShield = m_panel.Find<dfPanel>(PanelIntroShield);
		m_panelIntroShield.Hide();
		m_panelTutorText = m_panel.Find<dfPanel>(PanelTutorText).GetComponent<DFPanelTutorText>();
		m_panelTutorText.SetTutorialText(string.Empty);
		// Must run after m_panelEdit is found, because it looks up buttons inside that panel.
		UpdateToolbarEdit();
		
		m_panelCode.GetComponent<MapCode>().CodeChanged += OnCodeChanged;
		m_panel.IsVisibleChanged += HandleIsVisibleChanged;
		
		if(m_mapController.isShowIntro) {
			ShowIntro();
		}
		ShowXP();
		ShowSetup();
		ShowVersion();
	}
	
	private void ShowSetup() {
		dfLabel labelSetup = m_panelEdit.Find<dfLabel>(LabelSetup);
		labelSetup.Text = "setup " + Settings.instance.setupDir;
	}

	private void ShowVersion() {
		m_labelVersion.Text = "3.2.1";
	}
	
	/// <summary>
	/// Each time the root panel becomes visible, the screen fades in and the XP label is re-read
	/// from the current total score.
	/// </summary>
	private void HandleIsVisibleChanged(dfControl control, bool value) {
		if(value) {
			MenuController.instance.fader.FadeIn(null);
			ShowXP();
		}
	}
	public void OnKeyEscape() {
		// Escape closes the topmost layer first: the checkpoint edit menu, then the exit window,
		// then the intro, where a simulated shield click advances one page. Only when none of
		// these is open does it open the exit window.
		if(m_mapGUI.m_isEditCheckPointMenu) {
			m_mapGUI.HideEditCheckPointMenu();
		} else
		if(m_windowExit.IsVisible) {
			m_windowExit.GetComponent<DFWindowExit>().OnKeyEscape();
		} else
		if(m_panelIntroShield.IsVisible) {
			m_panelIntroShield.DoClick();
		} else {
			ShowExitWindow();
		}
	}
	public void ShowExitWindow() {
		m_windowExit.GetComponent<DFWindowExit>().Show();
	}
	
	private void UpdateToolbarEdit() {
		// The edit toolbar exists only in the full version. Outside editor mode only ButtonMap
		// shows. In editor mode ButtonEditableMap shows, plus exactly one of ButtonBuildMap and
		// ButtonPlayMap, chosen by isEditorPlayMode.
		m_panelEdit.IsVisible = Settings.isFullVersion;
		if(Settings.isFullVersion) {
			bool isEditorMode = m_mapController.isEditorMode;
			m_panelEdit.Find<dfButton>(ButtonBuildMap).IsVisible = isEditorMode && !m_mapController.isEditorPlayMode;
			m_panelEdit.Find<dfButton>(ButtonPlayMap).IsVisible = isEditorMode && m_mapController.isEditorPlayMode;
			m_panelEdit.Find<dfButton>(ButtonMap).IsVisible = !isEditorMode;
			m_panelEdit.Find<dfButton>(ButtonEditableMap).IsVisible = isEditorMode;
		}
	}
	
	//Events
	public void OnIsVisibleChanged(dfControl control, bool value) {
		// Only the root panel becoming visible refreshes the toolbar; the same event from child
		// controls is ignored.
		if(value && control == m_panel) {
			UpdateToolbarEdit();
		}
	}
	
	public void OnClick(dfControl control, dfMouseEventArgs mouseEvent) {
		// Dispatch goes by the GameObject name of the clicked control. Names not listed here do
		// nothing.
		switch(mouseEvent.Source.name) {
			case ButtonPlay:
				Play();
				break;
			case ButtonClosePwd:
				// Closing the password panel brings back the lives panel and resets the controller
				// state.
				HidePwd();
				m_mapController.ResetState();
				break;
			case ButtonEdit:
				m_mapGUI.ClearLevelSelector();
				GoToMenu();
				break;
			case ButtonMap:
				// ButtonMap enters editor mode and ButtonEditableMap leaves it. The toolbar is
				// refreshed afterwards so the swapped button appears.
				ShowEditorMap(true);
				UpdateToolbarEdit();
				break;
			case ButtonEditableMap:
				ShowEditorMap(false);
				UpdateToolbarEdit();
				break;
			case ButtonBuildMap:
				// ButtonBuildMap switches into editor play mode and ButtonPlayMap switches back.
				// Each swaps which of the two buttons is visible.
				m_mapController.isEditorPlayMode = true;
				UpdateToolbarEdit();
				break;
			case ButtonPlayMap:
				m_mapController.isEditorPlayMode = false;
				UpdateToolbarEdit();
				break;
			case ButtonIntro:
				ShowIntro();
				break;
			case ButtonEnding:
				ShowEnding();
				break;
		}
	}
	
	public void OnTextChanged(dfControl control, string text) {
		// Runs on every text change, so an action fires as soon as the typed text equals one of
		// the Settings values. Partial input matches nothing.
		if(control.name == TextboxPwd) {
			if(text == Settings.fullVersionPwd) {
				HidePwd();
				// Unlocking also refreshes the FPS label and the map, then shows the edit toolbar
				// through UpdateToolbarEdit.
				Settings.isFullVersion = true;
				MenuController.instance.UpdateFPSLabel();
				m_mapController.ResetState();
				m_mapController.OnShowMap();
				UpdateToolbarEdit();
			} else if(text == Settings.resetMapPwd) {
				HidePwd();
				CommonSpace.instance.ResetMap();
				m_mapController.FullUpdateMap();
				m_mapController.ResetState();
			} else if(text == Settings.introPwd) {
				HidePwd();
				m_mapController.ResetState();
				ShowIntro();
			}
		}
	}
	
	private void OnCodeChanged(MapCode mapCode, string code, bool isVisible) {
		// An empty code only resets controller state, and brings back the lives panel when the
		// code panel is not visible. The three numeric codes hide the code panel and run the same
		// reset-map, unlock and intro actions as the password textbox. Any other code does
		// nothing.
		if(code == string.Empty) {
			m_mapController.ResetState();
			if(!isVisible) {
				m_panelLives.IsVisible = true;
			}
		} else if(code == "1414") {
			mapCode.Hide();
			CommonSpace.instance.ResetMap();
			m_mapController.FullUpdateMap();
			m_mapController.ResetState();
			m_panelLives.IsVisible = true;
		} else if(code == "314159") {
			mapCode.Hide();
			Settings.isFullVersion = true;
			MenuController.instance.UpdateFPSLabel();
			m_mapController.ResetState();
			m_mapController.OnShowMap();
			UpdateToolbarEdit();
			m_panelLives.IsVisible = true;
		} else if(code == "2718") {
			mapCode.Hide();
			m_mapController.ResetState();
			m_panelLives.IsVisible = true;
			ShowIntro();
		}
	}

	public void ShowDialogBg(bool show) {
		// Cancelling first lets a show interrupt a running fade-out, whose completion would
		// otherwise hide the background, and the reverse. Both fades start from the current
		// opacity, so a reversal continues smoothly.
		LeanTween.cancel(m_dialogBg.gameObject);
		if(show) {
			m_dialogBg.Show();
			LeanTween.value(m_dialogBg.gameObject, Helper.DFUpdateOpacity, m_dialogBg.Opacity, 1f, 0.3f).setOnUpdateParam(m_dialogBg);
		} else {
			LeanTween.value(m_dialogBg.gameObject, Helper.DFUpdateOpacity, m_dialogBg.Opacity, 0f, 0.3f)
				.setOnUpdateParam(m_dialogBg)
				.setOnComplete((x) => {
					m_dialogBg.Hide();
				});
		}
	}

	public void ShowPwd() {
		// The password and code panels are exclusive, and the lives panel is hidden while either
		// one is open.
		m_panelPwd.IsVisible = true;
		m_panelPwd.Find<dfTextbox>(TextboxPwd).Focus();
		m_panelCode.IsVisible = false;
		m_panelLives.IsVisible = false;
	}

	public void ShowCode() {
		m_panelPwd.IsVisible = false;
		m_panelCode.IsVisible = true;
		m_panelLives.IsVisible = false;
	}

	public void ShowEditCheckPointMenu(int cycle, string checkPointName) {
		m_mapGUI.m_isEditCheckPointMenu = true;
		// Index 0 gives the first level name. Indices 1, 2 and so on are appended on new lines
		// prefixed with '>' until the model returns null. Example: names A, B and C yield the
		// title "A\n>B\n>C". A null first name leaves both strings empty.
		m_levelName = m_mapController.model.GetLevelFullName(cycle, checkPointName, 0);
		if(m_levelName == null) {
			m_levelName = string.Empty;
			m_levelTitle = string.Empty;
		} else {
			m_levelTitle = m_levelName;
			int i = 0;
			while(true) {
				string levelName = m_mapController.model.GetLevelFullName(cycle, checkPointName, ++i);
				if(levelName != null) {
					m_levelTitle += "\n>" + levelName;
				} else {
					break;
				}
			}
		}
	}
	
	public void ShowCycle(int cycle, int count) {
		// Example: cycle 2 of 5 shows "2/5".
		m_labelCycle.Text = string.Format("{0}/{1}", cycle, count);
	}

	public void ShowRegGift(int num, System.DateTime giftTime, System.DateTime notificationTime) {
		// m_labelRegGift is assigned in Start. A call that comes earlier retries every second
		// until the label exists.
		if(m_labelRegGift == null) {
			LeanTween.delayedCall(1f, () => {
				ShowRegGift(num, giftTime, notificationTime);
			});
			return;
		}
		m_labelRegGift.Text = string.Format("#{0} {1}\nn:{2}", num, giftTime, notificationTime);
	}

	private void Play() {
		// Play is ignored while an intro or ending is running.
		if(m_isIntro) {
			return;
		}
		m_mapController.PlayCurrent();
	}

	private void HidePwd() {
		m_panelPwd.IsVisible = false;
		// Clears the typed text so the next ShowPwd starts empty.
		m_panelPwd.Find<dfTextbox>(TextboxPwd).Text = string.Empty;
		m_panelLives.IsVisible = true;
	}

	private void ClearLevelSelector() {

	}

	private void GoToMenu() {
		// Leaving for the main menu is blocked while the editor GUI is on and its checkpoint edit
		// menu is open.
		if(m_mapGUI.enabled && m_mapGUI.m_isEditCheckPointMenu) {
			return;
		}
		MenuController.instance.ShowMainMenu();
	}

	private void ShowEditorMap(bool isEditorMode) {
		// The GUI enabled flag is set even when the mode switch is then skipped because the
		// checkpoint menu is open.
		m_mapGUI.enabled = isEditorMode;
		if(m_mapGUI.enabled && m_mapGUI.m_isEditCheckPointMenu) {
			return;
		}
		m_mapController.UpdateMode(isEditorMode);
	}
	
	private void HideEditCheckPointMenu() {
		m_mapGUI.m_isEditCheckPointMenu = false;
		m_levelName = string.Empty;
		m_levelTitle = string.Empty;
		m_mapController.ExitCheckPointMenu();
	}
	
	private void ShowXP() {
		// Shows the total score from the rubies system as plain digits.
		m_labelXP.Text = CommonSpace.instance.levelsRubySystem.totalScore.ToString();
	}
	
	private void ShowBottomBar(bool show) {
		dfPanel panel = m_panel.Find<dfPanel>(PanelBottomBarMain);
		// The cancel stops a running opposite fade from fighting this one. A tween starts only
		// when opacity is not already at the target. Unlike ShowDialogBg, the panel is never
		// hidden, only made transparent.
		LeanTween.cancel(panel.gameObject);
		if(show) {
			if(panel.Opacity < 1) {
				LeanTween.value(panel.gameObject, Helper.DFUpdateOpacity, panel.Opacity, 1f, 0.3f).setOnUpdateParam(panel);
			}
		} else {
			if(panel.Opacity > 0) {
				LeanTween.value(panel.gameObject, Helper.DFUpdateOpacity, panel.Opacity, 0f, 0.3f).setOnUpdateParam(panel);
			}
		}
	}
	
	//Intro
	private void StartIntro() {
		// Re-entry guard. The shield fades to 0.1 opacity over 0.5 seconds, and paging and the
		// click subscription start only when that fade completes. Clicks during the fade-in
		// therefore do nothing.
		if(m_isIntro) {
			return;
		}
		m_isIntro = true;
		if(!m_isEnding) {
			m_mapController.StartAutoRotation();
		}
		m_panelTutorText.Init();
		LeanTween.cancel(m_panelIntroShield.gameObject);
		m_panelIntroShield.Opacity = 0f;
		m_panelIntroShield.Show();
		LeanTween.value(m_panelIntroShield.gameObject, Helper.DFUpdateOpacity, 0f, 0.1f, 0.5f).setOnUpdateParam(m_panelIntroShield).setOnComplete((x) => {
			m_introPage = -1;
			NextPage();
			m_panelIntroShield.Click += OnIntroShieldClick;
		});
	}
	
	private void OnIntroShieldClick(dfControl control, dfMouseEventArgs mouseEvent) {
		NextAvatar();
	}
	
	private void EndIntro() {
		// The bottom bar is brought back only if an intro was running; ShowEnding never hid it.
		if(m_isIntro) {
			ShowBottomBar(true);
		}
		m_panelTutorText.SetTutorialText(string.Empty);
		m_panelTutorText.InitAvatarWizard(false);
		LeanTween.cancel(m_panelIntroShield.gameObject);
		// The flags are cleared and the click handler is removed only when this fade completes, so
		// Play stays blocked until the shield is gone.
		LeanTween.value(m_panelIntroShield.gameObject, Helper.DFUpdateOpacity, 1f, 0f, 0.5f).setOnUpdateParam(m_panelIntroShield).setOnComplete((x) => {
			m_panelIntroShield.Hide();
			m_isIntro = false;
			m_isEnding = false;
			m_panelIntroShield.Click -= OnIntroShieldClick;
			if(!m_isEnding) {
				m_mapController.EndAutoRotation();
			}
		});
	}
	
	private void NextAvatar() {
		// The tutor panel runs its avatar transition and then calls NextPage.
		m_panelTutorText.NextAvatar(NextPage);
	}
	
	private void NextPage() {
		// Pages are trimmed of trailing spaces, newlines, carriage returns and tabs, and pages
		// left empty are skipped by recursing. Past the last page the intro ends. Example: pages
		// "Hi", "  ", "Bye" show Hi first, the first click shows Bye, and the second click ends.
		m_introPage++;
		// The analytics event fires when page index 1 is reached, in the intro only and in the
		// player version.
		if(!m_isEnding && m_introPage == 1 && Settings.isPlayerVersion) {
			CommonSpace.instance.backOffice.GameAnaliticsFirstIntroPage2();
		}
		if(m_introPage < m_arrIntroText.Length) {
			string page = m_arrIntroText[m_introPage].TrimEnd(new char[]{' ', '\n', '\r', '\t'});
			if(page.Length == 0) {
				NextPage();
			} else {
				m_panelTutorText.SetTutorialText(page);
				m_panelTutorText.UpdateWizardAvatarPosition();
			}
		} else {
			EndIntro();
			if(!m_isEnding && Settings.isPlayerVersion) {
				CommonSpace.instance.backOffice.GameAnaliticsFirstPassIntro();
			}
		}
	}
	
	public void ShowIntro() {
		// The full version first tries the file-based data and falls back to the asset data when
		// that returns null; otherwise only the asset data is read. Nothing starts for a null or
		// empty page array.
		if(!m_isIntro) {
			m_arrIntroText = null;
			BoardDataFile data = null;
			if(Settings.isFullVersion) {
				data = new BoardDataFile(GameType.Shapes, GameKind.Survival);
				m_arrIntroText = data.LoadMapIntro();
			}
			if(m_arrIntroText == null) {
				data = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
				m_arrIntroText = data.LoadMapIntro();
			}
			if(m_arrIntroText != null && m_arrIntroText.Length > 0) {
				ShowBottomBar(false);
				StartIntro();
			}
		}
	}

	public void ShowEnding() {
		// Loads the same way as ShowIntro but reads the ending and leaves the bottom bar as it is.
		// m_isEnding is set before StartIntro so rotation and the intro analytics are skipped.
		if(!m_isIntro) {
			m_arrIntroText = null;
			BoardDataFile data = null;
			if(Settings.isFullVersion) {
				data = new BoardDataFile(GameType.Shapes, GameKind.Survival);
				m_arrIntroText = data.LoadMapEnding();
			}
			if(m_arrIntroText == null) {
				data = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
				m_arrIntroText = data.LoadMapEnding();
			}
			if(m_arrIntroText != null && m_arrIntroText.Length > 0) {
				m_isEnding = true;
				StartIntro();
			}
		}
	}
}
