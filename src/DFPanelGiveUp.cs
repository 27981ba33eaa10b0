/*
 * Runs the modal dialog that asks the player to confirm giving up a level. Start wires the close,
 * No and Yes buttons and sets the translated texts. Showing the panel hides other dialogs, pushes
 * it as modal and fades it in, while closing fades it out and pops the modal. Confirming hides the
 * dialog and the wizard avatar, then fades the screen out. At the end of that fade it goes to the
 * map or levels menu, first discarding the saved game and reporting analytics in the player
 * version.
 */
using UnityEngine;

public class DFPanelGiveUp : MonoBehaviour {

	const string ButtonGiveUpYes = "ButtonYes";
	const string ButtonGiveUpNo = "ButtonNo";
	const string ButtonCloseGiveUp = "ButtonCloseGiveUp";
	const string LabelName = "LabelName";
	
	dfPanel m_panel;
	dfButton m_buttonGiveUpYes;
	dfButton m_buttonGiveUpNo;
	dfButton m_buttonCloseGiveUp;
	
	bool m_isClosing;

	// Use this for initialization
	void Start () {
		m_panel = GetComponent<dfPanel>();
		
		m_buttonCloseGiveUp = m_panel.Find<dfButton>(ButtonCloseGiveUp);
		m_buttonGiveUpYes = m_panel.Find<dfButton>(ButtonGiveUpYes);
		m_buttonGiveUpNo = m_panel.Find<dfButton>(ButtonGiveUpNo);
		
		m_buttonCloseGiveUp.Click += OnCloseGiveUpClick;
		// Close and No share one handler, and both only hide the dialog.
		m_buttonGiveUpNo.Click += OnCloseGiveUpClick;
		m_buttonGiveUpYes.Click += OnGiveUpClick;
		
		m_panel.IsVisibleChanged += new PropertyChangedEventHandler<bool>(HandleIsVisibleChanged);
		
		Translations translation = CommonSpace.instance.translations;
		m_panel.Find<dfLabel>(LabelName).Text = translation.Get("GU_GIVE_UP");
		m_buttonGiveUpYes.Text = translation.Get("GU_YES");
		m_buttonGiveUpNo.Text = translation.Get("GU_NO");
	}
	
	void OnGiveUpClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		GiveUp();
	}
	
	void OnCloseGiveUpClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		Hide();
	}
	
	void HandleIsVisibleChanged (dfControl control, bool value)
	{
		if(value)
		{
			MenuController.instance.HideDialogs();
			
			dfGUIManager.PushModal(m_panel);
			FadeIn();
		}
		else
		{
			// When the fade-out completion sets IsVisible to false, this branch runs again, but
			// Hide returns at once because the panel is no longer visible.
			Hide();
		}
	}
	
	public void OnKeyEscape()
    {
        if (m_panel.IsVisible)
        {
            Hide();
        }
    }
	
	void FadeIn()
	{
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, 0, 1, 0.5f).setOnUpdateParam(m_panel);
	}
	
	public void Hide()
	{
		// Calls made while the fade-out is running are ignored.
		if(m_isClosing) return;
		if(!m_panel.IsVisible) return;
		
		CommonSpace.instance.gameController.gameEvents.ShowDialogBg(false);
		CommonSpace.instance.audioSound.Click();
		
		m_isClosing = true;
		
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, 1, 0, 0.5f).setOnUpdateParam(m_panel).setOnComplete(delegate(object x) {
				
			m_panel.IsVisible = false;
			dfGUIManager.PopModal();
			m_isClosing = false;
		});
	}
	
	void GiveUp()
	{		
		// Ignored while a screen transition is running, so a second confirm does not start another
		// fade-out.
		if(MenuController.instance.fader.isTransition) return;
		
		Hide();
		
		HideWizardAvatar();
		
		MenuController.instance.fader.FadeOut(PrivateShowMap);
	}
	
	void PrivateShowMap()
	{
		CommonSpace.instance.gameController.gameEvents.HideSubInventory();
			
		if(Settings.isPlayerVersion)
		{
			
			// Only the player version discards progress: it deletes the save, marks the board
			// finished and sends a give-up event with zero values and the tutorial flag.
			CommonSpace.instance.gameController.DeleteSavedGame();
			Settings.instance.mapGameData.FinishBoard();
			CommonSpace.instance.backOffice.GameAnalytics(GameState.PLAYER_GAVE_UP, CommonSpace.instance.gameController.levelNum, 
				0, 0, 0, false, CommonSpace.instance.gameController.isTrueTutorial);
		}
		
		// Runs in every build, after any player-version cleanup.
		CommonSpace.instance.gameController.ShowMapOrLevelsMenu();
	}
	
	void HideWizardAvatar()
	{
		CommonSpace.instance.gameController.HideWizardAvatar();
	}
}
