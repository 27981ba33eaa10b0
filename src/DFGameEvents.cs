/*
 * Drives the in-game heads-up display built with the dfGUI panel library. Start looks up the named
 * child panels and labels once, and every later call works through those cached references. Most
 * changes are animated with LeanTween, and each animation is usually cancelled first so that a new
 * tween starts from the control's current opacity or scale. The game controller and menus call in
 * to update moves, shield, score targets, help text, tutorial prompts and result dialogs, or to
 * play short fly-in, no-path and new-figure effects. The handlers for the help text, the tutorial
 * mask click and the buy dialog write `CommonSpace.instance.gameController.state` to give the turn
 * back to the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DFGameEvents : MonoBehaviour {
	/// <summary>
	/// Number of inventory items offered in one purchase from ShowBuyInventory.
	/// </summary>
	private const int INVENTORY_COUNT_TO_BUY = 3;

	/// <summary>
	/// Top edge of the board in GUI pixels from the top of the screen. FitInventoryPanel and both
	/// board fraction properties measure from here.
	/// </summary>
	public const int BOARD_Y_START = 210;
	/// <summary>
	/// Gap in pixels kept between the bottom of the square board area and the inventory panel.
	/// </summary>
	public const int INVENTORY_OFFSET = 20;
	
	private const string PanelTutorText = "PanelTutorText";
	private const string WizardPoint = "WizardPoint";
	
	private const string LabelName = "LabelName";
	private const string LabelMoves = "LabelMoves";
	private const string LabelAttempts = "LabelAttempts";

	private const string PanelShield = "PanelShield";
	private const string LabelShield = "LabelShield";

	private const string PanelFutureCombo = "PanelFutureCombo";
	private const string PanelFutureComboShield = "PanelFutureComboShield";

	private const string PanelScore = "PanelScore";
	private const string PanelMask = "PanelMask";
	private const string PanelWin = "PanelWin";
	private const string PanelLoose = "PanelLoose";
	private const string PanelGiveUp = "PanelGiveUp";

	private const string PanelBottomBarMain = "PanelBottomBarMain";
	private const string PanelInventory = "PanelInventory";

	private const string LevelIntro = "LevelIntro";
	private const string DialogBg = "DialogBg";
	
	private const string LabelHelp = "LabelHelp";

	private const string FlyShieldLabel = "Label";
	private const string FlyShieldSpriteChain = "SpriteChain";

	/// <summary>
	/// Fallback centre for the small figure view, in pixels from the top and right edges. It is
	/// used only when no score label positions were captured in Start.
	/// </summary>
	private const float FIGURE_VIEW_CENTER_FROM_TOP = 40;
	private const float FIGURE_VIEW_CENTER_FROM_RIGHT = 100;
	/// <summary>
	/// Cell size for the small figure indicator. NEW_FIGURE_CELL_SIZE is the cell size for the
	/// large figure that ShowNewFigure flies into it.
	/// </summary>
	private const float FIGURE_CELL_SIZE = 26;
	private const float NEW_FIGURE_CELL_SIZE = 102;

	public GameObject flyingShieldPrefab;
	public GameObject figureViewPrefab;
	public GameObject noPathEffectPrefab;
	public GameObject flyingScorePrefab;
	
	private dfPanel m_panel;
	
	private DFPanelTutorText m_dfPanelTutorText;
	
	private dfLabel m_labelName;
	private dfLabel m_labelAttempts;
	
	private dfPanel m_panelShield;
	private dfLabel m_labelShield;
	
	private dfPanel m_panelFutureCombo;
	private dfPanel m_panelFutureComboShield;
	
	/// <summary>
	/// Created lazily by ShowFigureIndicator and then reused. Hiding it does not destroy it.
	/// </summary>
	private dfPanel m_dfFigureView;

	private dfPanel m_panelWin;
	private dfPanel m_panelLoose;
	private dfPanel m_panelGiveUp;
	private DFPanelLoose m_loose;

	private dfLabel m_labelHelp;

	private DFBottomBarMain m_bottomBarMain;
	
	private dfPanel m_panelInventory;
	private DFPanelInventory m_inventory;

	private dfPanel m_panelLevelIntro;
	private DFLevelIntro m_levelIntro;

	private dfPanel m_panelMask;
	private DFPanelMask m_dfHighlightMask;

	private dfPanel m_dialogBg;

	/// <summary>
	/// Every dfLabel child of PanelScore, in the panel's child order. Index 0 is the main target
	/// slot that SetPlates, SetFigures and SetMonsters write to.
	/// </summary>
	private IList<dfLabel> m_labelsScore;
	
	// In viewport coordinates
	private Vector3[] m_scoreViewportPoints;

	#region Help
	float m_helpTime = -1;
	int m_helpClicks;
	int m_oldHelpClicks;
	bool m_isHelp;
	#endregion

	/// <summary>
	/// Set only through ShowButtonContinue. While it is true, a click on the highlight mask ends
	/// the current tutorial explanation.
	/// </summary>
	private bool m_isTapToTutorialContinue;
	
#region AttemptsEffect
	private Color m_attemptsColor;
	/// <summary>
	/// The attempts label blinks toward this colour in ShowAttemptsWarningEffect. m_attemptsColor
	/// keeps the label's colour from the scene so it can be restored.
	/// </summary>
	private Color WARNING_ATTEMPTS_COLOR = new Color(225.0f/255.0f, 70.0f/255.0f, 30.0f/255.0f);
#endregion	

	private Color finishedColor = new Color(115.0f/255.0f, 1.0f, 97.0f/255.0f);
	private Color warningColor = Color.red;
	private Color normalColor = Color.white;

	#region Methods
	void Start() {
		// Every child is found by name under this panel. The fields set here must exist before any
		// public method runs, because none of those methods checks them for null.
		m_panel = GetComponent<dfPanel>();
		
		m_dfPanelTutorText = m_panel.Find<dfPanel>(PanelTutorText).GetComponent<DFPanelTutorText>();
		
		m_labelName = m_panel.Find<dfLabel>(LabelName);
		m_labelName.Text = string.Empty;
		
		m_labelAttempts = m_panel.Find<dfLabel>(LabelAttempts);
		m_attemptsColor = m_labelAttempts.Color;
		
		m_panelShield = m_panel.Find<dfPanel>(PanelShield);
		m_labelShield = m_panelShield.Find<dfLabel>(LabelShield);
		
		m_panelFutureCombo = m_panel.Find<dfPanel>(PanelFutureCombo);
		m_panelFutureComboShield = m_panel.Find<dfPanel>(PanelFutureComboShield);
		
		m_dialogBg = m_panel.Find<dfPanel>(DialogBg);
		m_dialogBg.Hide();
		
		m_panelWin = m_panel.Find<dfPanel>(PanelWin);
		m_panelLoose = m_panel.Find<dfPanel>(PanelLoose);
		m_panelGiveUp = m_panel.Find<dfPanel>(PanelGiveUp);
		m_loose = m_panelLoose.GetComponent<DFPanelLoose>();

		m_labelHelp = m_panel.Find<dfLabel>(LabelHelp);
		
		m_bottomBarMain = m_panel.Find<dfPanel>(PanelBottomBarMain).GetComponent<DFBottomBarMain>();
		
		m_panelInventory = m_panel.Find<dfPanel>(PanelInventory);
		m_inventory = m_panelInventory.GetComponent<DFPanelInventory>();

		m_panelLevelIntro = m_panel.Find<dfPanel>(LevelIntro);
		m_levelIntro = m_panelLevelIntro.GetComponent<DFLevelIntro>();

		m_panelMask = m_panel.Find<dfPanel>(PanelMask);
		m_dfHighlightMask = m_panelMask.GetComponent<DFPanelMask>();
		
		// The score labels must be collected before ClearScore and the viewport points below,
		// since both walk this list.
		dfPanel scorePanel = m_panel.Find<dfPanel>(PanelScore);
		m_labelsScore = new List<dfLabel>();
		for (int i = 0; i < scorePanel.Controls.Count; i++) {
			dfControl control = scorePanel.Controls[i];
			if (control is dfLabel) {
				m_labelsScore.Add(control as dfLabel);
			}
		}

		// Positions are sampled once, here. If a label moves later, the stored viewport point goes
		// stale.
		Camera camera = scorePanel.GUIManager.RenderCamera;
		m_scoreViewportPoints = new Vector3[m_labelsScore.Count];
		for (int i = 0; i < m_scoreViewportPoints.Length; i++) {
			m_scoreViewportPoints[i] = camera.WorldToViewportPoint(m_labelsScore[i].transform.position);
		}
		
		ClearScore();
		// Runs after m_inventory is assigned, because it reads inventoryPadding.
		FitInventoryPanel();
		
		m_panel.IsVisibleChanged += HandleIsVisibleChanged;
		m_panelMask.Click += HandleTutorContinueClick;
		
		m_panel.Find<dfLabel>(LabelMoves).Text = CommonSpace.instance.translations.Get("GM_MOVES");
	}

	/// <summary>
	/// Each time the HUD becomes visible, the screen fades in and the bottom bar refreshes its
	/// info. Hiding the HUD does nothing.
	/// </summary>
	void HandleIsVisibleChanged (dfControl control, bool value)
	{
		if (value) {
			MenuController.instance.fader.FadeIn(null);
			m_bottomBarMain.UpdateShowInfo();
		}
	}
	#endregion
	#region Levels
	private void UpdateName() {
		m_labelName.Text = string.Format("{0} {1}", CommonSpace.instance.translations.Get("LI_LEVEL"), CommonSpace.instance.gameController.levelNum);
	}
	
	/// <summary>
	/// The inventory can only be moved up, never down. Example: panel width 640 and padding 30 give
	/// y = 210 + 640 - 30 + 20 = 840, so a panel at y 900 moves to 840 and one at 800 stays where
	/// it is.
	/// </summary>
	private void FitInventoryPanel() {
		Vector3 position = m_panelInventory.RelativePosition;
		int yInventory = (int)(BOARD_Y_START + m_panel.Width - m_inventory.inventoryPadding + INVENTORY_OFFSET);
		
		position.y = Mathf.Min(position.y, yInventory);
		m_panelInventory.RelativePosition = position;
	}

	public float boardStartYfraction {
		get {
			// Board top as a fraction of screen height. Example: 210 / 1136 ≈ 0.185.
			return (float)BOARD_Y_START/m_panel.GUIManager.GetScreenSize().y;
		}
	}
	
	/// <summary>
	/// Y board height fraction. X is always the screen width.
	/// </summary>
	/// <value>
	/// The height of the board.
	/// </value>
	public float boardHeightFraction {
		get {
			// Reverses the FitInventoryPanel layout: the space from the board top to the
			// inventory, capped at the screen width so the board stays at most square. Example:
			// inventory at 840, padding 30, width 640 and height 1136 give min(840 + 30 - 210 -
			// 20, 640) / 1136 = 640 / 1136 ≈ 0.563.
			return (Mathf.Min(m_panelInventory.RelativePosition.y + m_inventory.inventoryPadding - BOARD_Y_START - INVENTORY_OFFSET, m_panel.GUIManager.GetScreenSize().x)/m_panel.GUIManager.GetScreenSize().y);
		}
	}
	
	public void OnStartLevel(int level) {
		m_inventory.OnStartLevel(level);
		UpdateName();
	}
	
	public void UpdateInventoryLock(int level) {
		m_inventory.UpdateLock(level);
	}
	
	public void HideSubInventory() {
		m_inventory.HideSubInventory();
	}
	
	public bool isSubInventoryClicked {
		get {
			return m_inventory.isSubInventoryClicked;
		}
	}
	
	public void UpdateColorCount(int colors) {
		m_inventory.UpdateSubInventoryCount(colors);
	}
	
	/// <summary>
	/// Both future-combo panels are always faded together over 0.5 s. Running tweens are cancelled
	/// first, so reversing direction mid-fade continues from the current opacity.
	/// </summary>
	public void ShowFutureCombo(bool show) {
		LeanTween.cancel(m_panelFutureCombo.gameObject);
		LeanTween.cancel(m_panelFutureComboShield.gameObject);

		if (show && (!m_panelFutureCombo.IsVisible || m_panelFutureCombo.Opacity < 1.0f)) {
			// Starts from zero only when the panel was hidden. A panel caught partway through
			// fading out resumes from its current opacity.
			if (!m_panelFutureCombo.IsVisible) {
				m_panelFutureCombo.Opacity = 0;
				m_panelFutureComboShield.Opacity = 0;
			}
			m_panelFutureCombo.IsVisible = true;
			m_panelFutureComboShield.IsVisible = true;
			
			LeanTween.value(m_panelFutureCombo.gameObject, Helper.DFUpdateOpacity, m_panelFutureCombo.Opacity, 1f, 0.5f)
				 .setOnUpdateParam(m_panelFutureCombo);

			LeanTween.value(m_panelFutureComboShield.gameObject, Helper.DFUpdateOpacity, m_panelFutureComboShield.Opacity, 1f, 0.5f)
				 .setOnUpdateParam(m_panelFutureComboShield);
		} else if (!show && m_panelFutureCombo.IsVisible) {
			// The panels are hidden only once the fade-out completes, so they keep receiving draws
			// while fading.
			LeanTween.value(m_panelFutureCombo.gameObject, Helper.DFUpdateOpacity, m_panelFutureCombo.Opacity, 0, 0.5f)
				 .setOnUpdateParam(m_panelFutureCombo)
				 .setOnComplete((x) => { m_panelFutureCombo.IsVisible = false; });

			LeanTween.value(m_panelFutureComboShield.gameObject, Helper.DFUpdateOpacity, m_panelFutureComboShield.Opacity, 0, 0.5f)
				 .setOnUpdateParam(m_panelFutureComboShield)
				 .setOnComplete((x) => { m_panelFutureComboShield.IsVisible = false; });
		}
	}	
	
	/// <summary>
	/// Level intro is checked on its own, so its GoToMap can run and then one branch of the chain
	/// below also runs. The chain's priority is win, lose, give up, tutorial mask, and finally the
	/// bottom bar.
	/// </summary>
	public void OnKeyEscape() {
		if (m_panelLevelIntro.IsVisible) {
			m_levelIntro.GoToMap();
		}
		if (m_panelWin.IsVisible) {
			m_panelWin.GetComponent<DFPanelWin>().GoToMap();
		} else if (m_panelLoose.IsVisible) {
			m_panelLoose.GetComponent<DFPanelLoose>().OnKeyEscape();
		} else if (m_panelGiveUp.IsVisible) {
			m_panelGiveUp.GetComponent<DFPanelGiveUp>().OnKeyEscape();
		} else if (m_panelMask.IsVisible) {
			// Simulating a click routes to HandleTutorContinueClick, which only acts while the
			// tap-to-continue flag is set.
			m_panelMask.DoClick();
		} else {
			m_bottomBarMain.OnKeyEscape();
		}
	}	
	
	public bool IsNotAllowDialog() {
		return IsDialogOnScreen();
	}
	
	/// <summary>
	/// True while the level intro or any of the three result dialogs (win, lose, give up) is
	/// visible.
	/// </summary>
	public bool IsDialogOnScreen() {
		return m_panelLevelIntro.IsVisible 
			|| m_panelWin.IsVisible 
			|| m_panelLoose.IsVisible
			|| m_panelGiveUp.IsVisible;
	}
	
	/// <summary>
	/// Only the dialog that is showing is affected, and the lose dialog takes priority over the
	/// level intro.
	/// </summary>
	public void HideAvatars() {
		if (m_panelLoose.IsVisible) {
			m_loose.HideAvatars();
		} else if (m_panelLevelIntro.IsVisible) {
			m_levelIntro.HideAvatars(false);
		}
	}
	
	public void ShowAvatars() {
		if (m_panelLoose.IsVisible) {
			m_loose.ShowAvatars();
		} else if (m_panelLevelIntro.IsVisible) {
			m_levelIntro.ShowAvatars(false);
		}	
	}	
	
	public DFPanelLoose loose {
		get {
			return m_loose;
		}
	}
	
	public DFLevelIntro levelIntro {
		get {
			return m_levelIntro;
		}
	}
	
	public void ShowTutorialInventory(InventoryType? type) {
		m_inventory.ShowTutorialInventory(type);
	}
	
	/// <summary>
	/// Any open give-up dialog is closed first, so the dark background is shared with only one
	/// dialog.
	/// </summary>
	public void ShowWin() {
		HideGiveUp();
		ShowDialogBg(true);
		m_panelWin.Show();
	}
	
	public void ShowLoose() {
		HideGiveUp();
		ShowDialogBg(true);
		m_panelLoose.Show();
	}
	
	public void ShowGiveUp() {
		ShowDialogBg(true);
		m_panelGiveUp.Show();
	}
	
	private void HideGiveUp() {
		if (m_panelGiveUp.IsVisible) {
			m_panelGiveUp.GetComponent<DFPanelGiveUp>().Hide();		
		}
	}
	
	/// <summary>
	/// Does nothing while a modal control or a menu dialog is already up. The purchase result comes
	/// back through OnBoughtInventory.
	/// </summary>
	public void ShowBuyInventory(InventoryItem item) {
		// check that there is no alert present
		if ((dfGUIManager.GetModalControl() != null)) {
			return;
		}
		
		// check that there is no pause
		if (MenuController.instance.IsDialogOnScreen()) {
			return;
		}
		
		DFBuy buyPanel = MenuController.instance.dfBuy.GetComponent<DFBuy>();
		buyPanel.SetBuyType(false, false, true, item.type, INVENTORY_COUNT_TO_BUY, OnBoughtInventory);
		buyPanel.Show();
	}
	
	private void OnBoughtInventory(bool success, int count) {
		if (success) {
			// The bought type is read back from the buy panel, because the callback receives only
			// success and count.
			InventoryType type = MenuController.instance.dfBuy.GetComponent<DFBuy>().inventoryType;
			Inventory.instance.AddAndSave(type, count, true);
		}
		
		// Whether or not the purchase succeeded, a game waiting in the buying state returns to
		// idle. Any other state is left unchanged.
		if (CommonSpace.instance.gameController.state == GameState.PLAYER_BUYING_INVENTORY) {
			CommonSpace.instance.gameController.state = GameState.PLAYER_IDLE_START;
		}
	}

	/// <summary>
	/// Used to open map when player is not in the game (level intro, win screen etc)
	/// </summary>
	/// <value>
	/// The DF bottom bar main.
	/// </value>
	public DFBottomBarMain bottomBarMain {
		get {
			return m_bottomBarMain;
		}
	}
	#endregion
	#region Common
	/// <summary>
	/// m_helpClicks counts the help texts shown since ResetHelp. Once it is above zero, any later
	/// call hides the label, even one with new text.
	/// </summary>
	public void ShowHelp(string help) {
		// Once a help text was shown, the next tap ends help mode and gives the turn back.
		if (m_helpClicks > 0) {
			help = null;
			CommonSpace.instance.gameController.state = GameState.PLAYER_IDLE_START;
		}
		// A null or empty text only hides the label and leaves the count unchanged.
		if (help == null || help.Length == 0) {
			ShowLabelHelp(false);
		} else {
			m_labelHelp.Text = help;
			ShowLabelHelp(true);
			m_helpClicks++;
		}
		m_panel.Find<dfPanel>("PanelBottomBar").GetComponent<DFBottomBar>().ShowInfo();
	}
	
	public int helpClicks {
		get {
			return m_helpClicks;
		}
	}
	
	public void ResetHelp() {
		m_helpClicks = 0;
		m_oldHelpClicks = 0;
		m_helpTime = 0;
	}
	
	/// <summary>
	/// Cancelling first lets a show interrupt a running hide, so the background does not get hidden
	/// at the end of a stale fade-out.
	/// </summary>
	public void ShowDialogBg(bool show) {
		LeanTween.cancel(m_dialogBg.gameObject);
		
		if (show) {
			m_dialogBg.Show();
			LeanTween.value(m_dialogBg.gameObject, Helper.DFUpdateOpacity, m_dialogBg.Opacity, 1.0f, 0.3f)
				.setOnUpdateParam(m_dialogBg);
		} else {
			LeanTween.value(m_dialogBg.gameObject, Helper.DFUpdateOpacity, m_dialogBg.Opacity, 0f, 0.3f)
				 .setOnUpdateParam(m_dialogBg)
				 .setOnComplete((x) => { m_dialogBg.Hide(); });
		}
	}
	#endregion
	#region Scores
	/// <summary>
	/// Forwards new scores to both the level intro and the win panel, whichever of them has been
	/// found.
	/// </summary>
	public void UpdateLevelScoresView(int level, IList<LevelScoreData> scoreDataList) {
		if (m_levelIntro != null) {
			m_levelIntro.UpdateLevelScoresView(level, scoreDataList);
		}
		if (m_panelWin != null) {
			m_panelWin.GetComponent<DFPanelWin>().UpdateLevelScoresView(level, scoreDataList);
		}
	}
	
	public void UpdateFriendsView() {
		if (m_levelIntro != null) {
			m_levelIntro.UpdateFriendsView();
		}
		if (m_panelWin != null) {
			m_panelWin.GetComponent<DFPanelWin>().UpdateFriendsView();
		}
	}

	/// <summary>
	/// The hide path always fades from full opacity. On completion it resets the label to empty
	/// text at opacity 1, so the next show starts clean.
	/// </summary>
	private void ShowLabelHelp(bool show) {
		m_isHelp = show;
		if (!show) {
			if (m_labelHelp.IsVisible) {
				LeanTween.cancel(m_labelHelp.gameObject);
				LeanTween.value(m_labelHelp.gameObject, UpdateOpacity, 1f, 0f, 0.5f)
					.setOnUpdateParam(m_labelHelp)
					.setOnComplete((x) => {
					m_labelHelp.Hide();
					m_labelHelp.Text = string.Empty;
					m_labelHelp.Opacity = 1;
				});
			}
		} else {
			if (m_labelHelp.IsVisible) {
				LeanTween.cancel(m_labelHelp.gameObject);
			}
			m_labelHelp.Show();
			LeanTween.value(m_labelHelp.gameObject, UpdateOpacity, 0f, 1f, 0.5f)
				.setOnUpdateParam(m_labelHelp);
		}
	}
	
	private void UpdateOpacity(float value, object obj) {
		(obj as dfControl).Opacity = value;
	}

	/// <summary>
	/// Sets the player attempts.
	/// </summary>
	/// <param name='total'>
	/// Total movement count.
	/// </param>
	/// <param name='attempts'>
	/// Attempts left.
	/// </param>
	public void SetPlayerMoves(int total, int attempts) {
		m_labelAttempts.Text = attempts.ToString();
		
		int shield = total - attempts;
		
		ShowShield(shield > 0);
		
		if (shield > 0) {
			int oldShield = 0;
			// int.TryParse accepts the leading "+" written below, so "+2" reads back as 2. Empty
			// text fails and leaves oldShield at 0.
			int.TryParse(m_labelShield.Text, out oldShield);
			m_labelShield.Text = "+" + shield;
			// The punch plays only when the shield grows, not when it shrinks or stays the same.
			if (shield > oldShield) {
				LeanTween.scale(m_panelShield.gameObject, Vector3.one * 1f, 0.5f).setEase(LeanTweenType.punch);
			}
		} else {
			m_labelShield.Text = string.Empty;
		}
		
		// The blink runs only while total is 2 or less and at least one attempt is left. Otherwise
		// it stops and the colour is restored.
		ShowAttemptsWarningEffect(total <= 2 && attempts >= 1);
	}

	/// <summary>
	/// The panel is faded over 0.3 s only when its visibility actually changes, so repeated calls
	/// with the same value do nothing.
	/// </summary>
	private void ShowShield(bool show) {
		if (show && !m_panelShield.IsVisible) {
			LeanTween.cancel(m_panelShield.gameObject);
			m_panelShield.IsVisible = true;
			LeanTween.value(m_panelShield.gameObject, OnShieldOpacity, 0f, 1f, 0.3f);
		} else if (!show && m_panelShield.IsVisible) {
			LeanTween.cancel(m_panelShield.gameObject);
			LeanTween.value(m_panelShield.gameObject, OnShieldOpacity, 1f, 0f, 0.3f)
				.setOnComplete((x) => { m_panelShield.IsVisible = false; });
		}
	}

	void OnShieldOpacity(float value) {
		m_panelShield.Opacity = value;
	}
	
	/// <summary>
	/// An endless 1-second ping-pong between the normal and warning colours. The isTweening check
	/// stops repeated calls from stacking loops on the label.
	/// </summary>
	private void ShowAttemptsWarningEffect(bool show) {
		if (show) {
			if (LeanTween.isTweening(m_labelAttempts.gameObject)) {
				return;
			}
			LeanTween.value(m_labelAttempts.gameObject, OnAttemptsWarning, 0, 1, 1)
			.setLoopPingPong().setRepeat(-1);
		} else {
			LeanTween.cancel(m_labelAttempts.gameObject);
			m_labelAttempts.Color = m_attemptsColor;
		}
	}
	
	private void OnAttemptsWarning(float value) {
		m_labelAttempts.Color = Color.Lerp(m_attemptsColor, WARNING_ATTEMPTS_COLOR, value);
	}
	#endregion
	#region Common scores
	public Vector3[] scoreViewportPoints {
		get {
			return m_scoreViewportPoints;
		}
	}
	
	/// <summary>
	/// Blanks every score label and restores the normal colour. Setters that fill only some labels
	/// rely on this to clear the rest.
	/// </summary>
	public void ClearScore() {
		for (int i = 0; i < m_labelsScore.Count; i++) {
			m_labelsScore[i].Text = string.Empty;	
			m_labelsScore[i].Color = normalColor;
		}
	}

	public void SetPlates(int total, int picked) {
		m_labelsScore[0].Text = picked + "/" + total;
	}

	public void SetFigures(int total, int picked) {
		m_labelsScore[0].Text = picked + "/" + total;
	}

	public void SetMonsters(int total, int caught) {
		m_labelsScore[0].Text= caught + "/" + total;
	}
	
	/// <summary>
	/// Label 0 shows the common target when one is set. Each later label shows the next non-zero
	/// target, with `additional` skipping zero targets. Example: common target 10 and targets {0,
	/// 5, 3}: label 0 gets score/10 and additional becomes -1. Label 1 skips targets[0] = 0 and
	/// shows score[1]/5, and label 2 shows score[2]/3.
	/// </summary>
	public void SetPlayerScore(int m_playerCommonTarget, int[] m_playerTargets, int m_playerCommonScore, int[] m_playerScore) {
		int additional = 0;
		for (int i = 0; i < m_labelsScore.Count; i++) {
			if (i == 0 && m_playerCommonTarget > 0) {
				m_labelsScore[i].Text = m_playerCommonScore + "/" + m_playerCommonTarget;	
				m_labelsScore[i].Color = (m_playerCommonScore >= m_playerCommonTarget) ? finishedColor : normalColor;
				additional--;
			} else {
				for (; i + additional < m_playerTargets.Length && m_playerTargets[i+additional] == 0; additional++) {
				}
				// Stops when the targets run out, which leaves the remaining labels as they were.
				if (i + additional >= m_playerTargets.Length) {
					break;
				}
			
				m_labelsScore[i].Text = m_playerScore[i+additional] + "/" + m_playerTargets[i+additional];	
				m_labelsScore[i].Color = (m_playerScore[i+additional] >= m_playerTargets[i+additional]) ? finishedColor : normalColor;
			}
		}
	}
	
	/// <summary>
	/// Ignored while the label is still animating. Otherwise the label turns red and punches to 1.5
	/// times its size over 1 s, then eases back to its previous colour during the last quarter
	/// second. The completion handler sets that colour exactly.
	/// </summary>
	public void AnimateDecreaseCounter(int i) {
		if (LeanTween.isTweening(m_labelsScore[i].gameObject)) {
			return;
		}
		float time = 1.0f;
		Color oldColor = m_labelsScore[i].Color;
		m_labelsScore[i].Color = warningColor;
		
		LeanTween.scale(m_labelsScore[i].gameObject, m_labelsScore[i].transform.localScale * 1.5f, time)
			.setEase(LeanTweenType.punch)
			.setOnComplete((x) => { 
				m_labelsScore[i].Color = oldColor;
			});
		
		// The lambda captures i, so the index must still refer to the same label when the tween
		// runs.
		Action<float, object> updateColor = (v, o) => {
			m_labelsScore[i].Color = Color.Lerp(warningColor, oldColor, v);
		};
		LeanTween.value(m_labelsScore[i].gameObject, updateColor, 0f, 1f, time*0.25f)
			.setDelay(time*0.75f)
			.setEase(LeanTweenType.linear);
	}
	#endregion
	#region Tutorial
	/// <summary>
	/// Ends the tutorial explanation only when tap-to-continue was enabled. It hides the button and
	/// the mask and hands the step to the player.
	/// </summary>
	private void HandleTutorContinueClick (dfControl control, dfMouseEventArgs mouseEvent) {
		if (m_isTapToTutorialContinue) {
			ShowButtonContinue(false);
			m_dfHighlightMask.Hide();
			CommonSpace.instance.gameController.state = GameState.TUTOR_PLAYER_STEP;
		}
	}

	public void ShowButtonContinue(bool show) {
		m_dfPanelTutorText.ShowButtonContinue(show);
		m_isTapToTutorialContinue = show;
	}
	
	public void HideTutorialText() {
		m_dfPanelTutorText.HideTutorialText();
	}
	
	public void SetTutorialText(string text) {
		m_dfPanelTutorText.SetTutorialText(text);
	}
	
	public void InitAvatarWizard(bool show) {
		m_dfPanelTutorText.InitAvatarWizard(show);
	}

	public void UpdateWizardAvatarPosition(bool isTopPos) {
		m_dfPanelTutorText.UpdatePanelPosition(isTopPos);
		m_dfPanelTutorText.UpdateWizardAvatarPosition();
	}
	#endregion
	#region Effects
	/// <summary>
	/// The same prefab serves both NoPathEffect and NoMoveEffect, which differ only in which sprite
	/// they show. Each effect starts at half scale, grows back to full size while fading out over
	/// 1.5 s, and is removed and destroyed at the end.
	/// </summary>
	public void NoPathEffect(Vector2 viewportPos) {
		if (noPathEffectPrefab != null) {
			dfControl el = m_panel.AddPrefab(noPathEffectPrefab);
			el.Find<dfSprite>("SpriteNoPath").Show();
			
			el.transform.position = m_panel.GUIManager.RenderCamera.ViewportToWorldPoint(viewportPos);
			el.transform.localScale = el.transform.localScale * 0.5f;
			
			float time = 1.5f;

			LeanTween.value(el.gameObject, Helper.DFUpdateOpacity, 1f, 0f, time)
				.setOnUpdateParam(el)
				.setOnComplete((x) => {
					el.Parent.RemoveControl(el);
					Destroy(el.gameObject);
				});
			LeanTween.scale(el.gameObject, el.transform.localScale * 2.0f, time)
				.setEase(LeanTweenType.easeOutExpo);
		}
	}

	public void NoMoveEffect(Vector2 viewportPos) {
		if (noPathEffectPrefab != null) {
			dfControl el = m_panel.AddPrefab(noPathEffectPrefab);
			el.Find<dfSprite>("SpriteNoMove").Show();
			
			el.transform.position = m_panel.GUIManager.RenderCamera.ViewportToWorldPoint(viewportPos);
			el.transform.localScale = el.transform.localScale * 0.5f;
			
			float time = 1.5f;

			LeanTween.value(el.gameObject, Helper.DFUpdateOpacity, 1f, 0f, time)
				.setOnUpdateParam(el)
				.setOnComplete((x) => {
					el.Parent.RemoveControl(el);
					Destroy(el.gameObject);
				});
			LeanTween.scale(el.gameObject, el.transform.localScale * 2.0f, time)
				.setEase(LeanTweenType.easeOutExpo);
		}
	}
	
	/// <summary>
	/// The "+number" badge starts centred on the viewport point. GUI y runs downward, so the
	/// viewport y is flipped. Example: screen 640x1136, point (0.5, 0.25) and a 60x60 badge give a
	/// start of (290, 822).
	/// </summary>
	public void FlyShield(Vector3 viewportFrom, int number, bool showChain) {
		if (flyingShieldPrefab != null) {
			dfControl shield = m_panel.AddPrefab(flyingShieldPrefab);
			shield.Find<dfLabel>(FlyShieldLabel).Text = "+" + number;
			shield.Find<dfSprite>(FlyShieldSpriteChain).IsVisible = false;
			shield.BringToFront();
			Vector2 screen = shield.GUIManager.GetScreenSize();
			
			float x1 = screen.x * viewportFrom.x - shield.Width * 0.5f;
			float y1 = screen.y * (1 - viewportFrom.y) - shield.Height * 0.5f;
			shield.RelativePosition = new Vector2(x1, y1);
			
			float x2 = m_panelShield.RelativePosition.x;
			float y2 = m_panelShield.RelativePosition.y;
			
			float time = 1f;
			
			Action<Vector3> updateRelPos = (value) => { shield.RelativePosition = value; };
			// Moves linearly to the shield panel's corner in 1 s, then removes and destroys the
			// badge.
			LeanTween.value(shield.gameObject, updateRelPos, shield.RelativePosition, new Vector3(x2, y2), time)
				.setEase(LeanTweenType.linear)
				.setOnComplete((x) => {
				m_panel.RemoveControl(shield);
				Destroy(shield.gameObject);
			});
			
			// The scale pops to twice the start size in the first 0.4 s. Over the remaining 0.6 s
			// it shrinks until its height matches the shield panel's height.
			float time1 = time * 0.4f;
			float time2 = time - time1;
			
			Vector3 vFrom = shield.transform.localScale * 2;
			Vector3 vTo = shield.transform.localScale / shield.Size.y * m_panelShield.Size.y;
			
			LeanTween.scale(shield.gameObject, vFrom, time1).setEase(LeanTweenType.easeOutCirc);
			LeanTween.scale(shield.gameObject, vTo, time2).setDelay(time1).setEase(LeanTweenType.easeInCirc);
			
			LeanTween.value(shield.gameObject, UpdateOpacity, 0.9f, 0f, time).setEase(LeanTweenType.easeInExpo)
				.setOnUpdateParam(shield);
		}
	}
	
	/// <summary>
	/// Only vertical travel: the target keeps the start x and z. The label pops to 0.75 scale while
	/// fading in over 0.3 s, then shrinks to zero while fading out over the remaining 1.2 s.
	/// </summary>
	public void FlyScore(Vector3 viewportFrom, Vector3 viewportTo, int score) {
		if (flyingScorePrefab != null) {
			dfControl score1 = m_panel.AddPrefab(flyingScorePrefab);
			(score1 as dfLabel).Text = "+" + score;
			
			Vector3 s = score1.GUIManager.RenderCamera.ViewportToWorldPoint(viewportFrom);
			s.z = score1.transform.position.z;
			score1.transform.position = s;
			
			Vector3 f = score1.GUIManager.RenderCamera.ViewportToWorldPoint(viewportTo);
			f.z = s.z;
			f.x = s.x;

			const float time = 1.5f;
			const float timeFirstHalf = 0.3f;
			const float timeSecondHalf = time - timeFirstHalf;

			LeanTween.move(score1.gameObject, f, time).setEase(LeanTweenType.easeInQuad)
				.setOnComplete((x) => {
					score1.Parent.RemoveControl(score1);
					Destroy(score1.gameObject);
				});
			
			Vector3 v = score1.transform.localScale * 0.75f;
			score1.transform.localScale = Vector3.zero;
			LeanTween.scale(score1.gameObject, v, timeFirstHalf).setEase(LeanTweenType.easeOutSine);
			LeanTween.scale(score1.gameObject, Vector3.zero, timeSecondHalf).setDelay(timeFirstHalf).setEase(LeanTweenType.easeInSine);
			
			score1.Opacity = 0;
			LeanTween.value(score1.gameObject, Helper.DFUpdateOpacity, 0f, 1f, timeFirstHalf)
				.setOnUpdateParam(score1);
			LeanTween.value(score1.gameObject, Helper.DFUpdateOpacity, 1f, 0f, timeSecondHalf)
				.setDelay(timeFirstHalf).setEase(LeanTweenType.easeInExpo)
				.setOnUpdateParam(score1);
		}
	}
	#endregion
	#region Figure
	/// <summary>
	/// Creates, positions and shakes the figure view the first time only. Later calls just show or
	/// hide it.
	/// </summary>
	public void ShowFigureIndicator(bool show) {
		if (show) {
			if (m_dfFigureView == null) {
				m_dfFigureView = CreateFigureView(FIGURE_CELL_SIZE);
				Vector3 centerPos = GetFigureViewCenterPosFromRight();
				UpdateFigureViewPosition(m_dfFigureView, centerPos.x, centerPos.y);
				m_dfFigureView.GetComponent<DFFigureView>().EffectShake();
			}
			m_dfFigureView.Show();
		} else {
			HideFigureView(m_dfFigureView);
		}
	}

	public void UpdateFigureViewMatrix(FMatrix matrix) {
		if (m_dfFigureView != null && m_dfFigureView.IsVisible) {
			m_dfFigureView.GetComponent<DFFigureView>().SetMatrix(matrix);
			Vector3 centerPos = GetFigureViewCenterPosFromRight();
			UpdateFigureViewPosition(m_dfFigureView, centerPos.x, centerPos.y);
		}
	}
	
	/// <summary>
	/// Centres the figure just under the first score label, measured from the right and from the
	/// top. Example: viewport point (0.8, 0.9) on a 640x1136 panel gives 128 from the right and
	/// 1136 * 0.1 - 70 = 43.6 from the top.
	/// </summary>
	private Vector3 GetFigureViewCenterPosFromRight() {
		Vector3 pos = Vector3.zero;
		if (m_scoreViewportPoints != null && m_scoreViewportPoints.Length > 0) {
			pos = m_scoreViewportPoints[0];
			pos.x = m_panel.Width * (1 - pos.x);   // convert from left to right
			pos.y = m_panel.Height * (1 - pos.y) - 70; // convert from top to bottom & hard code
		} else {
			pos = new Vector3(FIGURE_VIEW_CENTER_FROM_RIGHT, FIGURE_VIEW_CENTER_FROM_TOP, 0);
		}
		return pos;
	}

	private dfPanel CreateFigureView(float cellSize) {
		dfPanel figureView = (dfPanel)m_panel.AddPrefab(figureViewPrefab);
		figureView.GetComponent<DFFigureView>().SetCellSize(cellSize);
		// Placed just below the highlight mask in Z order, so the tutorial mask draws over it.
		figureView.ZOrder = m_panel.Find<dfPanel>(PanelMask).ZOrder - 1;
		return figureView;
	}

	private void HideFigureView(dfControl view) {
        if (view != null)
            view.Hide();
	}

	/// <summary>
	/// Converts a centre given from the right and top into the view's top-left relative position,
	/// using its current size.
	/// </summary>
	private void UpdateFigureViewPosition(dfControl view, float centerFromRight, float centerFromTop) {
		float x = m_panel.Width - centerFromRight - view.Width * 0.5f;
		float y = centerFromTop - view.Height * 0.5f;
		view.RelativePosition = new Vector2(x, y);
	}

	/// <summary>
	/// The large figure stays invisible for 1 s, fades in over 0.2 s, then over 1 s fades out while
	/// moving to the small figure view and scaling to half the width ratio.
	/// ShowFigureIndicator(true) must have created m_dfFigureView first, because its position and
	/// width are read here.
	/// </summary>
	public void ShowNewFigure(FMatrix matrix) {
		dfPanel figureView = (dfPanel)m_panel.AddPrefab(figureViewPrefab);
        figureView.Opacity = 0;
		figureView.GetComponent<DFFigureView>().SetCellSize(NEW_FIGURE_CELL_SIZE);
		figureView.GetComponent<DFFigureView>().SetMatrix(matrix);
		figureView.RelativePosition = new Vector2((m_panel.Width - figureView.Width) * 0.5f, (m_panel.Height - figureView.Height) * 0.5f - 70);

		float delayTime = 1f;
		float showTime = 0.2f;
		float flyTime = 1f;

		LeanTween.value(figureView.gameObject, Helper.DFUpdateOpacity, 0f, 1f, showTime).setDelay(delayTime)
			.setOnUpdateParam(figureView);
		
		LeanTween.value(figureView.gameObject, Helper.DFUpdateOpacity, 1f, 0f, flyTime).setDelay(showTime + delayTime).setOnUpdateParam(figureView).setEase(LeanTweenType.easeInExpo)
			.setOnComplete((x) => { 
				figureView.Parent.RemoveControl(figureView);
				Destroy(figureView.gameObject);
			});
		LeanTween.move(figureView.gameObject, m_dfFigureView.transform.position, flyTime).setDelay(showTime + delayTime).setEase(LeanTweenType.easeInExpo);
		
		Vector3 to = new Vector3(m_dfFigureView.Width / figureView.Width * 0.5f, m_dfFigureView.Width / figureView.Width * 0.5f, 1);
		LeanTween.scale(figureView.gameObject, to, flyTime).setDelay(showTime + delayTime).setEase(LeanTweenType.easeInExpo);
	}
	#endregion
	public DFPanelMask highlightMask {
		get {
			return m_dfHighlightMask;
		}
	}

	/// <summary>
	/// Returns viewport positions used to point at HUD elements. Any element not listed gets (0,
	/// 0).
	/// </summary>
	public Vector2 GetViewportPosFor(GameInfoElement element) {
		switch (element) {
		case GameInfoElement.GUIShield:
			return m_labelShield.GUIManager.RenderCamera.WorldToViewportPoint(m_labelShield.transform.position);
			
		case GameInfoElement.GUIMoves:
			return m_labelAttempts.GUIManager.RenderCamera.WorldToViewportPoint(m_labelAttempts.transform.position);
			
		case GameInfoElement.GUITarget:
			return m_scoreViewportPoints[0];

		case GameInfoElement.AllInventory:
			// Horizontal centre, 51 px below the inventory top, flipped into viewport y. Example:
			// inventory at 840 on a 1136-high screen gives 1 - 891 / 1136 ≈ 0.216.
			return new Vector2(0.5f, 1.0f - (m_panelInventory.RelativePosition.y + 51f)/m_panelInventory.GUIManager.GetScreenSize().y);
			
		default:
			return Vector2.zero;
		}
	}
	
	public Vector2 GetSelectedInventoryViewportPos() {
		return m_inventory.GetSelectedInventoryViewportPos();
	}

	public void ScrollTo(InventoryType bonus) {
		m_inventory.ScrollTo(bonus);
	}

	public Vector3 GetInventoryViewportPos(InventoryType bonus) {
		return m_inventory.GetViewportPos(bonus);
	}
}
