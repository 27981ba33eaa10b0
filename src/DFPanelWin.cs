/*
 * Runs the level-won dialog. When its panel becomes visible it drops in as a modal and shows the
 * level title, the current and best scores and a friends score view, offering next, map, restart
 * and edit actions. Controls are found and wired once in Start, which leaves the panel hidden;
 * later showings go through IsVisibleChanged. Hide fades the panel out and pops the modal, and
 * m_isClosing blocks clicks meanwhile. Friends scores come in through UpdateLevelScoresView and
 * UpdateFriendsView, and m_isScoreForLevelShown limits them to one filled view per showing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DFPanelWin : MonoBehaviour
{		
	
	private const string LabelName = "LabelName";
	private const string PanelScore = "PanelScore";
	private const string PanelLastScore = "PanelLastScore";
	
	private const string ButtonEdit = "ButtonEdit";
	private const string ButtonMap = "ButtonMap";
	private const string ButtonRestart = "ButtonRestart";
	private const string ButtonNext = "ButtonNext";
	private const string LevelScoresView = "LevelScoresView";

	private const string ButtonFBConnect = "ButtonFBConnect";
	private const string LabelTitle = "LabelTitle";
	private const string LabelDesc = "LabelDesc";

       

    private dfPanel m_panel;
    
	private dfLabel m_labelName;
	private dfPanel m_panelScore;
	private dfPanel m_panelLastScore;
	private dfSprite m_spriteBonus;
	private dfSprite m_spriteBg;

	private dfPanel m_panelLevelScores;
	private dfButton m_buttonFBConnect;

	private dfButton m_buttonNext;	
	private dfButton m_buttonMap;
	private dfButton m_buttonRestart;
	private dfButton m_buttonEdit;
	
	private bool m_isClosing;
	/// <summary>
	/// Level set by Init; it stays 0 until the first showing, which UpdateFriendsView checks.
	/// </summary>
	private int m_level;
	/// <summary>
	/// Set once a non-empty score list is shown and reset when the panel hides, so later updates in
	/// the same showing do not replace it.
	/// </summary>
	private bool m_isScoreForLevelShown;

	private Vector2 m_startPosition;

	void Start()
	{
		m_panel = GetComponent<dfPanel>();
		m_panel.Opacity = 0;
		m_labelName = m_panel.Find<dfLabel>(LabelName);
		m_panelScore = m_panel.Find<dfPanel>(PanelScore);

		m_panelLastScore = m_panel.Find<dfPanel>(PanelLastScore);
		
		m_buttonFBConnect = m_panel.Find<dfButton>(ButtonFBConnect);
		m_buttonFBConnect.Hide();
		
		m_panelLevelScores = m_panel.Find<dfPanel>(LevelScoresView);
		m_panelLevelScores.Hide();

		m_buttonNext = m_panel.Find<dfButton>(ButtonNext);
		m_buttonMap = m_panel.Find<dfButton>(ButtonMap);
		m_buttonRestart = m_panel.Find<dfButton>(ButtonRestart);
		m_buttonEdit = m_panel.Find<dfButton>(ButtonEdit);
		// These hides run before IsVisibleChanged is subscribed below, so they do not trigger the
		// show/hide handler.
		m_panel.Hide(); 
		m_buttonEdit.Hide();
		m_buttonRestart.Hide();
		
        
		m_buttonFBConnect.Click += OnFBConnectClick;
		m_buttonNext.Click += NextHandleClick;
		m_buttonMap.Click += MapHandleClick;
		m_buttonEdit.Click += EditHandleClick;
		m_buttonRestart.Click += RestartHandleClick;


		m_panel.IsVisibleChanged += HandleIsVisibleChanged;
		// Captured before any DropIn moves the panel; each drop-in eases back to it.
		m_startPosition = m_panel.RelativePosition;

		
		Translations translations = CommonSpace.instance.translations;
		m_buttonFBConnect.Text = translations.Get ("W_CONNECT");
		m_panelLastScore.Find<dfLabel> (LabelTitle).Text = translations.Get ("W_YOU_BEST");
		m_buttonFBConnect.Find<dfLabel> (LabelDesc).Text = translations.Get ("W_SEE_HOW");
		m_buttonNext.Text = translations.Get ("W_NEXT");
		m_panelScore.Find<dfLabel> (LabelTitle).Text = translations.Get ("W_SCORE");
	}
    

	void HandleIsVisibleChanged (dfControl control, bool value)
	{
		if (value) {			
			// The connect button appears only when the player is not logged in.
			m_buttonFBConnect.IsVisible = !CommonSpace.instance.friendsManager.isLoggedIn;
			MenuController.instance.HideDialogs();
			DropIn ();
			dfGUIManager.PushModal (m_panel);
			
			BoardData bd = CommonSpace.instance.gameController.boardData;
			Init(bd, CommonSpace.instance.gameController.levelNum, CommonSpace.instance.gameController.isTutorial);
		} else {
			// Reset so the next showing accepts a fresh score list.
			m_isScoreForLevelShown = false;
		}
	}
	

	void Init(BoardData bd, int levelNum, bool isTutorial)
	{		
		m_level = levelNum;
		m_labelName.Text = string.Format ("{0} {1}", CommonSpace.instance.translations.Get("W_LEVEL"), m_level);
		// Both score panels receive the same level and differ only in the flag passed to
		// ShowScore.
		m_panelScore.GetComponent<DFPanelScore> ().ShowScore (m_level, true);
		m_panelLastScore.GetComponent<DFPanelScore> ().ShowScore (m_level, false);
		ShowHideButtons ();

		m_panelLevelScores.GetComponent<DFLevelScoresView>().ShowScoresForLevel(m_level);
	}

	void ShowHideButtons()
	{
		m_buttonRestart.IsVisible = Settings.isFullVersion;
		m_buttonEdit.IsVisible = Settings.instance.GetGameData(CommonSpace.instance.gameController.isMapGame).allowEdit;
	}




	void NextHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{		
		if (m_isClosing) {
			return;
		}

		// When the shown level is the map's current level, Next returns to the map with autoplay
		// set instead of starting a board; GoToMap applies its own closing and transition checks.
		if (CommonSpace.instance.gameController.isMapGame && IsCurrentLevel()) {
			CommonSpace.instance.mapAutoPlay = true;
			GoToMap();
		} else {
			if (MenuController.instance.fader.isTransition) {
				return;
			}
			Hide ();
			CommonSpace.instance.gameController.StopFireworks();
			CommonSpace.instance.mapAutoPlay = false;
			StartNextBoard();
		}
	}
	
	bool IsCurrentLevel() {
		return CommonSpace.instance.mapModel.GetCurrentLevelNum() == m_level;
	}


	void MapHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing) {
			return;
		}
		GoToMap();
	}
	
	void RestartHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing) {
			return;
		}
		
		if (MenuController.instance.fader.isTransition) {
			return;
		}
		
		Hide ();
		CommonSpace.instance.gameController.StopFireworks();
		RestartBoard();
	}
	
	void EditHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing) {
			return;
		}
		Hide ();
		CommonSpace.instance.gameController.StopFireworks();
		GoToEditor ();
	}
	

	/// <summary>
	/// Update callback that receives the control through the tween's extra parameter; only y is
	/// replaced and x is kept.
	/// </summary>
	void UpdatePositionY (float value, object obj) {
		dfControl control = obj as dfControl;
		Vector2 pos = control.RelativePosition;
		pos.y = value;
		control.RelativePosition = pos;
	}

	/// <summary>
	/// Parameters that are not a dfControl are ignored.
	/// </summary>
	void UpdateObjectOpacity (float value, object obj) {
		dfControl control = obj as dfControl;
		if (control != null) {
			control.Opacity = value;
		}
	}

	void FadeIn() {
		LeanTween.value (gameObject, UpdateOpacity, 0f, 1f, 0.5f);
	}
	
	/// <summary>
	/// Drops the panel from one height above the top (a height of 300 gives y = -300) to the stored
	/// position over one second with overshoot. Unlike the lose panel, no avatars follow it.
	/// </summary>
	void DropIn () {
		Vector2 startPos = new Vector2 (m_startPosition.x, -m_panel.Height);
		m_panel.RelativePosition = startPos;
		m_panel.Opacity = 1;
		LeanTween.value (gameObject, UpdatePosition, startPos, m_startPosition, 1f).setEase (LeanTweenType.easeOutBack);
	}
	
	
	
	void UpdatePosition (Vector3 pos) {
		m_panel.RelativePosition = pos;
	}
	
	/// <summary>
	/// Returns at once while closing or hidden. Cancelling the object's tweens stops an unfinished
	/// drop-in; after the 0.5 s fade the panel is hidden, the modal popped and m_isClosing cleared.
	/// </summary>
	public void Hide ()
	{
		if (m_isClosing || !m_panel.IsVisible) {
			return;
		}		

		CommonSpace.instance.gameController.gameEvents.ShowDialogBg (false);
		CommonSpace.instance.audioSound.Click ();
		m_isClosing = true;
		
		LeanTween.cancel (gameObject);


		LeanTween.value (gameObject, UpdateOpacity, 1, 0, 0.5f).setOnComplete(
			(x) => {				
				m_panel.IsVisible = false;
				dfGUIManager.PopModal ();
				m_isClosing = false;}
		);
	}

	void UpdateOpacity (float value) {

		m_panel.Opacity = value;
	}

	void StartNextBoard ()
	{
		CommonSpace.instance.gameController.StartNextBoard ();
	}
	
	void RestartBoard ()
	{
		CommonSpace.instance.gameController.RestartBoard ();
	}
	
	void GoToEditor ()
	{
		
		MenuController.instance.ShowEditor(true);
	}



	/// <summary>
	/// Hide runs before the transition check, so during a fader transition the panel still fades
	/// out, but the map progress level is not stored and no map fade starts.
	/// </summary>
	public void GoToMap ()
	{
		if (m_isClosing) {
			return;
		}

		Hide();

		if (MenuController.instance.fader.isTransition) {
			return;
		}
		CommonSpace.instance.mapProgressFromLevel = m_level;
		CommonSpace.instance.gameController.StopFireworks();
		
		MenuController.instance.fader.FadeOut(CommonSpace.instance.gameController.ShowMapOrLevelsMenu);
	}
	

	//Facebook
	void OnFBConnectClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		CommonSpace.instance.audioSound.Click ();

		FriendsManager friendsManager = CommonSpace.instance.friendsManager;

		if (friendsManager.isLoggedIn) {
			return;
		}

		// A login already in progress blocks a second Login call; the click sound plays either
		// way.
		if (friendsManager.isLoggingIn){
			return;
		}

		friendsManager.Login ();
	}

	public void UpdateFriendsView()
	{
		// Asks for the scores again only while the panel is visible, has shown a level and has not
		// yet filled its view.
		if (m_panel.IsVisible && m_level > 0 && !m_isScoreForLevelShown) {
			m_panelLevelScores.GetComponent<DFLevelScoresView>().ShowScoresForLevel(m_level);
		}
	}

	public void UpdateLevelScoresView(int level, IList<LevelScoreData> scoreDataList)
	{
		// m_panelLevelScores is null until Start has run.
		if (m_panelLevelScores == null || m_isScoreForLevelShown) {
			return;
		}
			
		m_buttonFBConnect.IsVisible = !CommonSpace.instance.friendsManager.isLoggedIn;

		if (CommonSpace.instance.friendsManager.isLoggedIn && m_panel.IsVisible) {
			// An empty list leaves the flag unset, so a later update can still fill the view.
			if (scoreDataList.Count > 0) {
				m_isScoreForLevelShown = true;
			}
			m_panelLevelScores.GetComponent<DFLevelScoresView>().UpdateView(level, scoreDataList);
		} else {
			// When logged out or when the panel is hidden, the scores view is hidden.
			m_panelLevelScores.GetComponent<DFLevelScoresView>().HidePanel();
		}
	}

}
