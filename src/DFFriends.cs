using UnityEngine;

/// <summary>
/// Friends window hosting the DFFriendsView strip. It opens at once when signed in; RequestShow
/// asks for it to open as soon as a pending sign-in brings the friends in.
/// </summary>
public class DFFriends : MonoBehaviour
{
	private const string FriendsView = "FriendsView";
	private const string ButtonClose = "ButtonClose";
	private const string LabelLoginError = "LabelLoginError";

	private dfPanel m_panel;
	private DFFriendsView m_friendsView;
	private dfLabel m_labelLoginError;
	private bool m_isShowRequested;
	private bool m_isClosing;

	void Start()
	{
		m_panel = GetComponent<dfPanel>();
		m_friendsView = m_panel.Find<dfPanel>(FriendsView).GetComponent<DFFriendsView>();
		m_labelLoginError = m_panel.Find<dfLabel>(LabelLoginError);
		m_panel.Find<dfButton>(ButtonClose).Click += OnCloseClick;
	}

	public void Show()
	{
		m_isShowRequested = false;
		CommonSpace.instance.audioSound.Click();
		m_isClosing = false;
		LeanTween.cancel(gameObject);
		m_labelLoginError.Hide();
		m_panel.Opacity = 0f;
		m_panel.Show();
		m_panel.BringToFront();
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, 0f, 1f, 0.3f).setOnUpdateParam(m_panel);
		UpdateView();
	}

	public void RequestShow()
	{
		m_isShowRequested = true;
	}

	/// <summary>
	/// Called by FriendsManager whenever friends, scores or pictures arrive: opens the window if
	/// it was requested and the player is now signed in, and refreshes the strip while it shows.
	/// </summary>
	public void UpdateFriendsView()
	{
		if (m_panel == null) {
			return;
		}
		if (m_isShowRequested && CommonSpace.instance.friendsManager.isLoggedIn) {
			Show();
		} else if (m_panel.IsVisible) {
			UpdateView();
		}
	}

	/// <summary>
	/// A failed sign-in drops the request to open; an open window says it failed.
	/// </summary>
	public void ShowFBLoginError()
	{
		m_isShowRequested = false;
		if (m_panel != null && m_panel.IsVisible) {
			m_labelLoginError.Show();
		}
	}

	private void UpdateView()
	{
		m_friendsView.SetNeedUpdate();
		m_friendsView.UpdateView();
	}

	private void OnCloseClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		Hide();
	}

	public void OnKeyEscape()
	{
		Hide();
	}

	public void Hide()
	{
		if (m_isClosing || !m_panel.IsVisible) {
			return;
		}
		CommonSpace.instance.audioSound.Click();
		m_isClosing = true;
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 0f, 0.3f)
			.setOnUpdateParam(m_panel)
			.setOnComplete((x) => {
				m_friendsView.HidePanel();
				m_panel.IsVisible = false;
				m_isClosing = false;
			});
	}
}
