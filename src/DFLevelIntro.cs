using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Dialog shown before a level: its number, its targets with their avatars and the friends' scores
/// on it. Play starts the level, Map (or Escape) goes back to the map. It is not modal (DFGameEvents.IsDialogOnScreen
/// tests its visibility): it opens while the dialog before it (loss, win) still fades out, whose PopModal would take it.
/// </summary>
public class DFLevelIntro : MonoBehaviour
{
	private const string LabelName = "LabelName";
	private const string PanelTargets = "PanelTargets";
	private const string LevelScoresView = "LevelScoresView";
	private const string ButtonPlay = "ButtonPlay";
	private const string ButtonMap = "ButtonMap";

	private dfPanel m_panel;
	private dfLabel m_labelName;
	private DFPanelTargets m_targets;
	private dfPanel m_panelLevelScores;
	private dfButton m_buttonPlay;
	private dfButton m_buttonMap;

	private bool m_isClosing;
	private int m_level;
	private bool m_isScoreForLevelShown;
	private Vector2 m_startPosition;

	void Start()
	{
		m_panel = GetComponent<dfPanel>();
		m_labelName = m_panel.Find<dfLabel>(LabelName);
		m_targets = m_panel.Find<dfPanel>(PanelTargets).GetComponent<DFPanelTargets>();
		m_panelLevelScores = m_panel.Find<dfPanel>(LevelScoresView);
		m_panelLevelScores.Hide();
		m_buttonPlay = m_panel.Find<dfButton>(ButtonPlay);
		m_buttonMap = m_panel.Find<dfButton>(ButtonMap);
		m_panel.Hide();

		m_buttonPlay.Click += OnPlayClick;
		m_buttonMap.Click += OnMapClick;

		m_startPosition = m_panel.RelativePosition;
		m_buttonPlay.Text = CommonSpace.instance.translations.Get("MAP_PLAY");
	}

	/// <summary>
	/// isTutorial is not read here: a tutorial level is introduced like any other.
	/// </summary>
	public void Show(BoardData bd, bool isTutorial)
	{
		m_level = CommonSpace.instance.gameController.levelNum;
		m_isScoreForLevelShown = false;
		m_labelName.Text = string.Format("{0} {1}", CommonSpace.instance.translations.Get("LI_LEVEL"), m_level);

		MenuController.instance.HideDialogs();
		CommonSpace.instance.gameController.gameEvents.ShowDialogBg(true);
		m_isClosing = false;
		LeanTween.cancel(gameObject);
		m_panel.Show();
		DropIn();

		m_targets.ClearTargets();
		m_targets.ShowTargets(bd);
		m_targets.isAvatarsFollowPanel = true;
		ShowAvatars(true);

		m_panelLevelScores.Hide();
		m_panelLevelScores.GetComponent<DFLevelScoresView>().ShowScoresForLevel(m_level);
	}

	private void DropIn()
	{
		Vector2 startPos = new Vector2(m_startPosition.x, -m_panel.Height);
		m_panel.RelativePosition = startPos;
		m_panel.Opacity = 1;
		LeanTween.value(gameObject, UpdatePosition, startPos, m_startPosition, 1f).setEase(LeanTweenType.easeOutBack);
	}

	private void UpdatePosition(Vector3 pos)
	{
		m_panel.RelativePosition = pos;
	}

	/// <summary>
	/// With isEffect the avatars grow in or shrink away; without it they just turn on or off.
	/// </summary>
	public void ShowAvatars(bool isEffect)
	{
		if (isEffect) {
			m_targets.EffectShowAvatars();
		} else {
			m_targets.ShowAvatars();
		}
	}

	public void HideAvatars(bool isEffect)
	{
		if (isEffect) {
			m_targets.EffectHideAvatars();
		} else {
			m_targets.HideAvatars();
		}
	}

	private void OnPlayClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing || MenuController.instance.fader.isTransition) {
			return;
		}
		Hide();
		CommonSpace.instance.gameController.OnIntroClosedToPlay();
	}

	private void OnMapClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		GoToMap();
	}

	/// <summary>
	/// As in the win dialog, the dialog closes even during a fade, but the map is reached only
	/// when no fade runs.
	/// </summary>
	public void GoToMap()
	{
		if (m_isClosing) {
			return;
		}
		Hide();
		if (MenuController.instance.fader.isTransition) {
			return;
		}
		MenuController.instance.fader.FadeOut(CommonSpace.instance.gameController.ShowMapOrLevelsMenu);
	}

	/// <summary>
	/// The avatars shrink away with the dialog and the targets are cleared when its fade-out ends.
	/// </summary>
	private void Hide()
	{
		if (m_isClosing || !m_panel.IsVisible) {
			return;
		}
		CommonSpace.instance.gameController.gameEvents.ShowDialogBg(false);
		CommonSpace.instance.audioSound.Click();
		m_isClosing = true;
		m_targets.isAvatarsFollowPanel = false;
		HideAvatars(true);
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, UpdateOpacity, 1, 0, 0.5f).setOnComplete(
			(x) => {
				m_targets.ClearTargets();
				m_panel.IsVisible = false;
				m_isClosing = false;
			});
	}

	private void UpdateOpacity(float value)
	{
		m_panel.Opacity = value;
	}

	public void UpdateFriendsView()
	{
		// m_level stays 0 until the dialog is first shown, so an early call does nothing.
		if (m_panel.IsVisible && m_level > 0 && !m_isScoreForLevelShown) {
			m_panelLevelScores.GetComponent<DFLevelScoresView>().ShowScoresForLevel(m_level);
		}
	}

	/// <summary>
	/// Friends' scores show only for a signed-in player while the dialog is up; once a non-empty
	/// list is shown, later lists are ignored until the next Show.
	/// </summary>
	public void UpdateLevelScoresView(int level, IList<LevelScoreData> scoreDataList)
	{
		if (m_panelLevelScores == null || m_isScoreForLevelShown) {
			return;
		}
		if (CommonSpace.instance.friendsManager.isLoggedIn && m_panel.IsVisible) {
			if (scoreDataList.Count > 0) {
				m_isScoreForLevelShown = true;
			}
			m_panelLevelScores.GetComponent<DFLevelScoresView>().UpdateView(level, scoreDataList);
		} else {
			m_panelLevelScores.GetComponent<DFLevelScoresView>().HidePanel();
		}
	}
}
