using UnityEngine;

/// <summary>
/// Options window: shows whether the player is signed in to the social network, signs in or out,
/// and tells when a sign-in failed. It is opened by showing its panel.
/// </summary>
public class DFOptions : MonoBehaviour
{
	private const string ButtonLogin = "ButtonLogin";
	private const string ButtonLogout = "ButtonLogout";
	private const string ButtonClose = "ButtonClose";
	private const string LabelLoginError = "LabelLoginError";

	private dfPanel m_panel;
	private dfButton m_buttonLogin;
	private dfButton m_buttonLogout;
	private dfLabel m_labelLoginError;
	private bool m_isClosing;

	void Start()
	{
		m_panel = GetComponent<dfPanel>();
		m_buttonLogin = m_panel.Find<dfButton>(ButtonLogin);
		m_buttonLogout = m_panel.Find<dfButton>(ButtonLogout);
		m_labelLoginError = m_panel.Find<dfLabel>(LabelLoginError);

		m_buttonLogin.Click += OnLoginClick;
		m_buttonLogout.Click += OnLogoutClick;
		m_panel.Find<dfButton>(ButtonClose).Click += OnCloseClick;
		m_panel.IsVisibleChanged += HandleIsVisibleChanged;
		UpdateFBView();
	}

	private void HandleIsVisibleChanged(dfControl control, bool value)
	{
		if (value) {
			m_labelLoginError.Hide();
			UpdateFBView();
			m_panel.BringToFront();
			LeanTween.cancel(gameObject);
			LeanTween.value(gameObject, Helper.DFUpdateOpacity, 0f, 1f, 0.3f).setOnUpdateParam(m_panel);
		}
	}

	/// <summary>
	/// Called by FriendsManager whenever the sign-in state may have changed. Before Start it does
	/// nothing; Start shows the state then.
	/// </summary>
	public void UpdateFBView()
	{
		if (m_panel == null) {
			return;
		}
		FriendsManager friendsManager = CommonSpace.instance.friendsManager;
		m_buttonLogin.IsVisible = !friendsManager.isLoggedIn;
		m_buttonLogout.IsVisible = friendsManager.isLoggedIn;
		if (friendsManager.isLoggedIn) {
			m_labelLoginError.Hide();
		}
	}

	public void ShowFBLoginError()
	{
		if (m_panel != null && m_panel.IsVisible) {
			m_labelLoginError.Show();
		}
	}

	private void OnLoginClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		CommonSpace.instance.audioSound.Click();
		m_labelLoginError.Hide();
		CommonSpace.instance.friendsManager.Login();
	}

	private void OnLogoutClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		CommonSpace.instance.audioSound.Click();
		CommonSpace.instance.friendsManager.Logout();
		UpdateFBView();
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
				m_panel.IsVisible = false;
				m_isClosing = false;
			});
	}
}
