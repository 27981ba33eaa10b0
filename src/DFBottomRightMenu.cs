/*
 * Second pop-up menu with the same scheme as DFBottomLeftMenu: a MenuAnimator, a delayed HideMenu
 * on mouse release, and CancelInvoke plus an animation guard in item handlers. Under Google Play
 * (isGP), the three items open achievements and two leaderboards, logging in first if needed.
 * Under Facebook, the second item shows friends or starts login. Under VK, the menu button opens
 * the friends window directly instead of toggling the submenu.
 */
using UnityEngine;

public class DFBottomRightMenu : MonoBehaviour
{
    private const string ButtonMenu = "ButtonMenu";
    private const string Button1 = "Button1";
    private const string Button2 = "Button2";
    private const string Button3 = "Button3";
    private const string SpriteBg = "SpriteBg";

	private dfPanel m_panel;
	private dfSprite m_spriteBg;
    private dfButton m_buttonMenu;
    private dfButton m_button1;
    private dfButton m_button2;
    private dfButton m_button3;

    private MenuAnimator        m_menuAnimator;
	
	void Start () 
	{
        m_panel = GetComponent<dfPanel>();
		m_spriteBg = m_panel.Find<dfSprite>(SpriteBg);
		m_spriteBg.Hide();
        m_buttonMenu = m_panel.Find<dfButton>(ButtonMenu);
        m_button1 = m_panel.Find<dfButton>(Button1);
        m_button2 = m_panel.Find<dfButton>(Button2);
        m_button3 = m_panel.Find<dfButton>(Button3);

        m_buttonMenu.Click += OnMenuClick;
        m_button1.Click += OnButton1Click;
        m_button2.Click += OnButton2Click;
        m_button3.Click += OnButton3Click;

        m_panel.IsVisibleChanged += HandleIsMenuVisibleChanged;
        m_spriteBg.IsVisibleChanged += HandleIsSubmenuVisibleChanged;

        m_menuAnimator = new MenuAnimator(m_spriteBg);
	}

    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            Invoke("HideMenu", 0.1f);
        }
    }
	
	private void HandleIsMenuVisibleChanged(dfControl control, bool value)
	{
        if(value == false)
            m_menuAnimator.HideMenuInstantly();
	}
	/// <summary>
	/// Any pending delayed hide is cancelled whenever the submenu appears or disappears.
	/// </summary>
	private void HandleIsSubmenuVisibleChanged(dfControl control, bool value)
	{
        CancelInvoke();
	}

    /// <summary>
    /// The action runs only when already logged in. Otherwise login starts, and the action is not
    /// queued here, so the user must press again afterwards.
    /// </summary>
    private void CallOrLogIn(System.Action action)
    {
        FriendsManager friends = CommonSpace.instance.friendsManager;
        if (friends.isLoggedIn)
        {
            action();
        }
        else
        {
            friends.Login();
        }
    }

	private void OnButton1Click(dfControl control, dfMouseEventArgs mouseEvent)
	{
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        HideMenu();
        var friends = CommonSpace.instance.friendsManager;
        if (friends.isGP)
        {
            CallOrLogIn(friends.gPlay.AchievementUI);
        }
	}
	private void OnButton2Click(dfControl control, dfMouseEventArgs mouseEvent)
	{
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        HideMenu();
        var friends = CommonSpace.instance.friendsManager;
        if (friends.isGP)
        {
            CallOrLogIn(friends.gPlay.LiderboardTotalScoreUI);
        }
        else if (friends.isFB)
        {
            LoginFB();
        }
	}
	private void OnButton3Click(dfControl control, dfMouseEventArgs mouseEvent)
	{
        CancelInvoke();
        if (m_menuAnimator.isAnimating) return;
        HideMenu();
        var friends = CommonSpace.instance.friendsManager;
        if (friends.isGP)
        {
            CallOrLogIn(friends.gPlay.LiderboardLevelUI);
        }

	}

	private void OnMenuClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
        var friends = CommonSpace.instance.friendsManager;
        if (friends.isVK)
        {
            // On VK, pressing while logged out does nothing.
            if (friends.isLoggedIn)
            {
                MenuController.instance.dfFriends.GetComponent<DFFriends>().Show();
            }
        }
        else
        {
            m_menuAnimator.ToggleMenu();
        }
	}
    private void HideMenu()
    {
        if (! m_menuAnimator.isShown) return;
        m_menuAnimator.HideAnimated();
    }

    /// <summary>
    /// When logged in, the friends window opens at once. Otherwise it is asked to show via
    /// RequestShow. Login starts only if none is in progress, so repeated presses don't start a
    /// second one.
    /// </summary>
    private void LoginFB()
    {
        var friends = CommonSpace.instance.friendsManager;
        print("1 LoginFB " + friends.isLoggedIn);
        if (friends.isLoggedIn)
        {
            MenuController.instance.dfFriends.GetComponent<DFFriends>().Show();
            return;
        }
        print("2 LoginFB ");

        if (CommonSpace.instance.audioSound != null) CommonSpace.instance.audioSound.Click();
        MenuController.instance.dfFriends.GetComponent<DFFriends>().RequestShow();

        if (friends.isLoggingIn) return;
        print("3 LoginFB ");

        friends.Login();
    }
}
