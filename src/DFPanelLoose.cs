/*
 * Runs the level-lost dialog. When its panel becomes visible it drops in as a modal and fills in
 * the level title, the lose reason, the targets and one randomly chosen inventory item offered for
 * purchase. A second window in the same panel asks to retry after giving up: retrying restarts the
 * board when lives remain and otherwise opens the buy-lives dialog. Child controls are looked up
 * by name and wired once, on the first visibility change. Most buttons ignore clicks while
 * m_isClosing is set (from Hide until its fade-out ends) or while the fader is in a transition.
 */
using UnityEngine;
using System;

public class DFPanelLoose: MonoBehaviour
{
	private const string REASON_NO_MOVES = "OUT OF MOVES";
	private const string REASON_NO_SPACE = "OUT OF SPACE";

	private const int MOVES_TO_BUY = 10;
	private const int INVENTORY_UNITS_TO_BUY = 3;


	private const string WindowLoose = "WindowLoose";
	private const string WindowRetry = "WindowRetry";

	private const string PanelTargets = "PanelTargets";
	private const string PanelBuy = "PanelBuy";
	private const string LabelName = "LabelName";
	private const string LabelReason = "LabelReason";
	private const string ButtonEdit = "ButtonEdit";
	private const string ButtonMap = "ButtonMap";
	private const string ButtonGiveUp = "ButtonGiveUp";
	private const string ButtonRestart = "ButtonRestart";
	private const string ButtonBuy = "ButtonBuy";
	private const string SpriteInventoryAdd = "SpriteInventoryAdd";
	private const string SpriteGlow1 = "SpriteGlow1";
	private const string SpriteGlow2 = "SpriteGlow2";

	private const string ButtonRetry = "ButtonRetry";
	private const string ButtonCloseRetry = "ButtonClose";
	
	private const string LabelMoves = "LabelMoves";


	private dfPanel m_panel;
	private dfPanel m_windowLoose;
	private dfPanel m_windowRetry;

	private dfLabel m_labelName;
	private dfLabel m_labelReason;
	private dfPanel m_panelTargets;
	private DFPanelTargets m_targets;
	
	private dfPanel m_panelBuy;

	private dfButton m_buttonMap;
	private dfButton m_buttonGiveUp;
	private dfButton m_buttonRestart;
	private dfButton m_buttonEdit;
	private dfButton m_buttonBuy;
	private dfSprite m_spriteInventoryAdd;
	
	private dfSprite m_spriteLight1;
	private dfSprite m_spriteLight2;

	private dfLabel m_labelRetryName;
	private dfButton m_buttonRetry;
	private dfButton m_buttonCloseRetry;


	/// <summary>
	/// True from the start of Hide until its fade-out completes; click handlers and GoToMap check
	/// it so input is ignored during the closing animation.
	/// </summary>
	private bool m_isClosing;
	/// <summary>
	/// Chosen once per showing by ShowInventoryToBuy, so the sprite shown, the purchase made and
	/// the units granted all refer to the same item.
	/// </summary>
	private InventoryType m_inventoryToBuy;
	private bool m_isInitialized;

	/// <summary>
	/// Resting position of the panel, read once in InitControls; DropIn animates back to it on
	/// every showing.
	/// </summary>
	private Vector2 m_startPosition;

	void Start()
	{
		// Only the event is hooked here; the children are resolved lazily by InitControls on the
		// first visibility change.
		m_panel = GetComponent<dfPanel>();
		m_panel.IsVisibleChanged += HandleIsVisibleChanged;			
	}

	/// <summary>
	/// Resolves and wires every child control once, guarded by m_isInitialized, so repeated
	/// visibility changes never attach click handlers twice.
	/// </summary>
	void InitControls()
	{
		if (!m_isInitialized) {

			m_panel = GetComponent<dfPanel>();	
			m_windowLoose = m_panel.Find<dfPanel>(WindowLoose);


			m_panelTargets = m_windowLoose.Find<dfPanel>(PanelTargets);
			m_targets = m_panelTargets.GetComponent<DFPanelTargets>();

			m_panelBuy = m_windowLoose.Find<dfPanel>(PanelBuy);
			
			
			m_labelName = m_windowLoose.Find<dfLabel>(LabelName);
			m_labelReason = m_windowLoose.Find<dfLabel>(LabelReason);

			
			m_buttonMap = m_windowLoose.Find<dfButton>(ButtonMap);
			m_buttonGiveUp = m_windowLoose.Find<dfButton>(ButtonGiveUp);
			m_buttonRestart = m_windowLoose.Find<dfButton>(ButtonRestart);
			m_buttonEdit = m_windowLoose.Find<dfButton>(ButtonEdit);

			// The buy button, item sprite and glow sprites sit inside the buy panel, so they are
			// searched there rather than under the lose window.
			m_buttonBuy = m_panelBuy.Find<dfButton>(ButtonBuy);	
			m_spriteInventoryAdd = m_panelBuy.Find<dfSprite>(SpriteInventoryAdd);	
			
			m_spriteLight1 = m_panelBuy.Find<dfSprite>(SpriteGlow1);	
			m_spriteLight2 = m_panelBuy.Find<dfSprite>(SpriteGlow2);	
			
			m_windowRetry = m_panel.Find<dfPanel>(WindowRetry);

			// The retry window reuses the LabelName name, so this lookup is scoped to
			// m_windowRetry to get that window's own title label.
			m_labelRetryName = m_windowRetry.Find<dfLabel>(LabelName);
			m_buttonRetry = m_windowRetry.Find<dfButton>(ButtonRetry);
			m_buttonCloseRetry = m_windowRetry.Find<dfButton>(ButtonCloseRetry);

			
			// Hiding the panel here raises IsVisibleChanged again; m_isInitialized is already set
			// at that point, so the nested InitControls call returns at once and adds no handlers.
			m_isInitialized = true;
			m_panel.IsVisible = false;
			m_buttonEdit.IsVisible = false;
			m_buttonRestart.IsVisible = false;
			
			// The map button is disabled and gets no click handler here.
			m_buttonMap.Disable();
			
			
			m_buttonGiveUp.Click += OnGiveUpClick;
			m_buttonEdit.Click += EditHandleClick;
			m_buttonRestart.Click += RestartHandleClick;
			m_buttonBuy.Click += BuyHandleClick;
			m_buttonCloseRetry.Click += OnCloseRetryClick;
			m_buttonRetry.Click += OnRetryClick;
			

			
			// Read before any DropIn has moved the panel, so it holds the layout position.
			m_startPosition = m_panel.RelativePosition;


			Translations translations = CommonSpace.instance.translations;
			m_buttonRetry.Text = translations.Get ("LO_RETRY");
			m_buttonGiveUp.Text = translations.Get ("LO_GIVE_UP");
			m_buttonBuy.Text = translations.Get ("LO_BUY");
			m_panelBuy.Find<dfLabel> (LabelMoves).Text = translations.Get ("LO_MOVES");
		}
	}

	/// <summary>
	/// First showing, traced: the event arrives with true, InitControls hides the panel (the nested
	/// false event only stops the lights), the first branch sees true but a hidden panel and shows
	/// it again, and that nested true event runs the full show path before the outer call returns.
	/// Later showings go straight to the second branch.
	/// </summary>
	void HandleIsVisibleChanged (dfControl control, bool value)
	{
		InitControls ();
		if (value && !m_panel.IsVisible) {
			m_panel.IsVisible = true;
			return;
		}
		if (value) {
			MenuController.instance.HideDialogs ();

			// Each push here is matched by the pop in Hide's fade-out completion.
			dfGUIManager.PushModal (m_panel);

			// Every showing starts on the lose window, even if the retry window was left open
			// before.
			m_windowRetry.Hide();
			m_windowLoose.Show();
			DropIn ();
			Init (CommonSpace.instance.gameController.boardData, CommonSpace.instance.gameController.isTutorial);
			Helper.DFRotateLight(m_spriteLight1, true);
			Helper.DFRotateLight(m_spriteLight2, true);
		} else {
			Helper.DFRotateLight(m_spriteLight1, false);
			Helper.DFRotateLight(m_spriteLight2, false);
		}
	}
	
	/// <summary>
	/// Fills both windows from the game controller's current state; targets are cleared first so a
	/// previous level's entries do not remain.
	/// </summary>
	void Init(BoardData bd, bool isTutorial)
	{

		ShowLevelName(bd);
		ShowLooseReason();
		ShowInventoryToBuy();

		ShowHideButtons ();
		m_targets.ClearTargets ();
		m_targets.ShowTargets (bd, CommonSpace.instance.gameController.GetScoreValues (), true);
	}
	


	public void HideAvatars()
	{
		m_targets.HideAvatars ();
	}
	
	
	public void ShowAvatars()
	{
		m_targets.ShowAvatars ();
	}



	
	void ShowHideButtons()
	{
		m_buttonRestart.IsVisible = Settings.isFullVersion;
		m_buttonEdit.IsVisible = Settings.instance.GetGameData(CommonSpace.instance.gameController.isMapGame).allowEdit;
	}
	
	void ShowLevelName(BoardData bd)
	{
		int levelNum = CommonSpace.instance.gameController.levelNum;
		// Builds the LO_LEVEL translation followed by a space and the level number, e.g. level 12
		// ends in " 12"; the same title goes to both windows.
		string levelTitle = string.Format("{0} {1}", CommonSpace.instance.translations.Get("LO_LEVEL"), levelNum);
		m_labelName.Text = levelTitle;
		m_labelRetryName.Text = levelTitle;
	}



	void ShowLooseReason()
	{
		LooseReason looseReason = CommonSpace.instance.gameController.looseReason;
		string translation = null;
		// Any reason other than the two handled ones leaves the reason label empty.
		switch (looseReason) {
			case LooseReason.NoMoves:
				translation = CommonSpace.instance.translations.Get ("LO_REASON_NO_MOVES");
				break;
			
			case LooseReason.NoSpace:
                translation = CommonSpace.instance.translations.Get("LO_REASON_NO_SPACE");
				break;

			default:
				translation = string.Empty;
				break;
		}
		
		m_labelReason.Text = translation;
	}

	
	void ShowInventoryToBuy()
	{
		m_inventoryToBuy = GetInventoryType ();
		m_spriteInventoryAdd.SpriteName = ShopEvents.GetSpriteName (m_inventoryToBuy, false);
	}
	

	/// <summary>
	/// Reports the give-up first, then cross-fades to the retry window; ShowRetry does nothing
	/// during a fader transition, but the give-up is reported regardless.
	/// </summary>
	void GiveUp()
	{
		if (m_isClosing) {
			return;
		}

		CommonSpace.instance.gameController.OnPlayerGaveUp ();
		
		ShowRetry (true);
	}
	
	void OnGiveUpClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		GiveUp ();
	}



	void OnCloseRetryClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		GoToMap ();
	}
	
	/// <summary>
	/// Hide starts the fade-out before the choice, so the panel closes either way; with no lives
	/// left, the buy-lives dialog decides what follows through OnBuyLives.
	/// </summary>
	void OnRetryClick (dfControl control, dfMouseEventArgs mouseEvent)
	{		
		if (m_isClosing) {
			return;
		}

		if (MenuController.instance.fader.isTransition) {
			return;
		}

		Hide ();


		if (CanRetry ()) {
			RestartBoard ();
		} else {
			ShowBuyLivesDialog();
		}



	}

	bool CanRetry() {
		// At least one life is needed; zero or fewer blocks a retry.
		return CommonSpace.instance.livesSystem.lives > 0;
	}

	/// <summary>
	/// Hides the retry window and opens the shared buy dialog with OnBuyLives as its result
	/// callback.
	/// </summary>
	void ShowBuyLivesDialog ()
	{
		ShowRetry (false);

		DFBuy dfBuy = MenuController.instance.dfBuy.GetComponent<DFBuy>();
		dfBuy.SetBuyType (true, true, false, InventoryType.Bomb, 3, OnBuyLives);
		dfBuy.Show ();
	}

	/// <summary>
	/// Lives are checked again after the purchase rather than trusting success alone. If the panel
	/// has already faded out, Hide inside GoToMap returns at once and only the map fade-out runs.
	/// </summary>
	void OnBuyLives (bool success, int count) {
		if (success) {
			CommonSpace.instance.livesSystem.AddBoughtLife(count);
		}
		if (CanRetry ()) {
			RestartBoard ();
		} else {
			GoToMap();
		}
	}

	/// <summary>
	/// Showing hides the avatars and starts the 0.3 s cross-fade only when the retry window is not
	/// already up, so repeated calls do not restart the fade.
	/// </summary>
	void ShowRetry (bool show)
	{
		if (MenuController.instance.fader.isTransition) {
			return;
		}

		if (show) {
			if (!m_windowRetry.IsVisible) {
				m_targets.HideAvatars();
				Helper.DFCrossFade (m_windowLoose, m_windowRetry, 0.3f);
			}
		} else {
			if (m_windowRetry.IsVisible) {
				m_windowRetry.Hide ();
			}
		}
	}

	
	void MapHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		ShowRetry (true);
	}
	
	/// <summary>
	/// Unlike Retry, this path reports a give-up and restarts through RestartCurrentBoard without
	/// checking lives.
	/// </summary>
	void RestartHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing) {
			return;
		}


		if (MenuController.instance.fader.isTransition) {
			return;
		}

		CommonSpace.instance.gameController.OnPlayerGaveUp ();
		Hide ();

		CommonSpace.instance.gameController.RestartCurrentBoard ();
	}
	
	void EditHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing) {
			return;
		}
		Hide ();
		GoToEditor ();
	}

	
	/// <summary>
	/// The avatars stay hidden during the purchase; OnBuyComplete shows them again if it fails,
	/// while success closes the panel instead.
	/// </summary>
	void BuyHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing) {
			return;
		}

		if (MenuController.instance.fader.isTransition) {
			return;
		}

		m_targets.HideAvatars();


		Buy ();
	}
	
	
	void Buy()
	{
		// In the full version no purchase is made and the result counts as a success at once.
		if (Settings.isFullVersion == true) {
				OnBuyComplete (true);
		} else {		

			Buy buy = new Buy();
			buy.Execute (false, m_inventoryToBuy, true, OnBuyComplete);
		}
	}
	
	void OnBuyComplete (bool success)
	{
		if (success) {
			OnBuySuccessfull();
		} else {
			m_targets.ShowAvatars();
		}
	}
	
	/// <summary>
	/// Continues the level with MOVES_TO_BUY (10) extra moves plus INVENTORY_UNITS_TO_BUY (3) units
	/// of the offered item; analytics, sent only in the player version, carry the item as its
	/// enum's integer value.
	/// </summary>
	void OnBuySuccessfull()
	{
		Hide ();
		if (Settings.isPlayerVersion) {
			CommonSpace.instance.backOffice.GameAnalytics (GameState.BUY_MOVES, CommonSpace.instance.gameController.levelNum, (int)m_inventoryToBuy, 0, 0f, false, CommonSpace.instance.gameController.isTrueTutorial);
		}
		CommonSpace.instance.gameController.OnContinueAfterLost (MOVES_TO_BUY, m_inventoryToBuy, INVENTORY_UNITS_TO_BUY);
	}
	

	/// <summary>
	/// UnityEngine.Random.Range with int bounds excludes the upper bound, so the index runs from 0
	/// to Length-1. That picks one of five items when isSmallChain is set (Reducer is left out) and
	/// one of six otherwise. Running out of space always offers Lightning, and any other reason
	/// falls back to Bomb.
	/// </summary>
	InventoryType GetInventoryType()
	{
		LooseReason looseReason = CommonSpace.instance.gameController.looseReason;
		InventoryType inventoryType = InventoryType.Bomb;		
		switch (looseReason) {
			case LooseReason.NoMoves:
				InventoryType[] possibleTypesForNoMoves = null;
				if (CommonSpace.instance.gameController.isSmallChain) {
					 possibleTypesForNoMoves = new InventoryType[] {InventoryType.Lightning, InventoryType.Hammer, InventoryType.SuperBrush, InventoryType.Teleport, InventoryType.Swap};
				} else {
					 possibleTypesForNoMoves = new InventoryType[] {InventoryType.Lightning, InventoryType.Hammer, InventoryType.SuperBrush, InventoryType.Reducer, InventoryType.Teleport, InventoryType.Swap};
				}

				inventoryType = possibleTypesForNoMoves[UnityEngine.Random.Range(0,possibleTypesForNoMoves.Length)];
				break;
			
			case LooseReason.NoSpace:		
				InventoryType[] possibleTypesForNoSpace = new InventoryType[] {InventoryType.Lightning};
				inventoryType = possibleTypesForNoSpace[UnityEngine.Random.Range(0,possibleTypesForNoSpace.Length)];		

				break;
			
			default:
				break;
		}
		
		return inventoryType;
	}
	
	void FadeIn() {
		LeanTween.value (gameObject,  Helper.DFUpdateOpacity, 0f, 1f, 0.5f).setOnUpdateParam(m_panel);
	}
	
	/// <summary>
	/// Places the panel one full height above the top (a height of 400 gives y = -400) and eases it
	/// to m_startPosition over one second with easeOutBack, which overshoots before settling. The
	/// avatars follow the panel until 1.1 seconds, just after the tween ends.
	/// </summary>
	void DropIn () {
		m_targets.isAvatarsFollowPanel = true;
		Vector2 startPos = new Vector2 (m_startPosition.x, -m_panel.Height);
		m_panel.RelativePosition = startPos;
		m_panel.Opacity = 1;
		float duration = 1f;
		LeanTween.value (gameObject,  UpdatePosition, startPos, m_startPosition, duration).setEase (LeanTweenType.easeOutBack);
		LeanTween.delayedCall (duration*1.1f, (x) => {
			m_targets.isAvatarsFollowPanel = false;});
	}



	/// <summary>
	/// The tween's Vector3 converts to the Vector2 position, dropping z.
	/// </summary>
	void UpdatePosition (Vector3 pos) {
		m_panel.RelativePosition = pos;
	}

	/// <summary>
	/// Returns at once while already closing or when hidden, so repeated calls start only one fade.
	/// Cancelling the object's tweens stops an unfinished drop-in. When the 0.5 s fade ends, hiding
	/// the panel raises IsVisibleChanged, which stops the lights; the modal is then popped and
	/// m_isClosing cleared.
	/// </summary>
	public void Hide ()
	{
		if (m_isClosing || !m_panel.IsVisible) {
			return;
		}

		m_targets.ClearTargets ();

		CommonSpace.instance.gameController.gameEvents.ShowDialogBg (false);
		CommonSpace.instance.audioSound.Click ();
		m_isClosing = true;
	
		LeanTween.cancel (gameObject);	
		LeanTween.value (gameObject, Helper.DFUpdateOpacity, 1, 0, 0.5f).setOnUpdateParam(m_panel).setOnComplete(
			(x) => {
			m_panel.IsVisible = false;
			dfGUIManager.PopModal ();
			m_isClosing = false;}
		);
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
	/// Closes the panel, hides the avatars and fades the screen out, calling ShowMapOrLevelsMenu
	/// when the fade ends. It is blocked while closing or during a transition.
	/// </summary>
	public void GoToMap ()
	{
		if (m_isClosing) {
			return;
		}
		
		
		if (MenuController.instance.fader.isTransition) {
			return;
		}
		
		Hide();
		m_targets.HideAvatars ();
		MenuController.instance.fader.FadeOut(CommonSpace.instance.gameController.ShowMapOrLevelsMenu);
	}
	
	/// <summary>
	/// Escape is ignored while the lose window is showing; only from the retry window does it lead
	/// to the map.
	/// </summary>
	public void OnKeyEscape() {
		if (m_windowLoose.IsVisible) {
		} else {
			GoToMap();
		}
    }
}
