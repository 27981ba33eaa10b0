/*
 * Shows a horizontal strip of friends' scores for one level, with the local player's own score
 * merged in. ShowScoresForLevel records the level, requests scores and clears old rows. UpdateView
 * then accepts only results for that level, builds a tagged row for each score whose social id
 * resolves to a friend, and remembers the player's row. A coroutine later scrolls to that row,
 * sizes or hides the scrollbar, centers short lists and fades the panel in. HidePanel fades out
 * and removes the rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;

public class DFLevelScoresView : MonoBehaviour {

	/// <summary>
	/// Rows created here carry this tag, so ClearView and CleanUp remove only them and leave other
	/// children of the scroll panel alone.
	/// </summary>
	const string TAG = "f";
	
	const string ScrollPanel = "ScrollPanel";
	const string LabelScore = "LabelScore";
	const string LabelFirstName = "LabelFirstName";
	const string LabelLastName = "LabelLastName";
	const string WebSprite = "WebSprite";
	
	public GameObject friendLevelScorePrefab;
	
	int m_level;
	
	dfPanel m_panel;
	dfScrollPanel m_scrollPanel;
	dfControl m_meControl;

	void Start () {	
		m_panel = GetComponent<dfPanel>();
		
		m_scrollPanel = m_panel.Find<dfScrollPanel>(ScrollPanel);
	}
	
	void HandleIsVisibleChanged (dfControl control, bool value)
	{
		// Scrolls only while the player's row is still a child; after CleanUp the reference is
		// null.
		if(value && m_meControl != null && m_scrollPanel.Controls.Contains(m_meControl))
		{
			m_scrollPanel.ScrollIntoView(m_meControl);
		}
	}
	
	public void ShowScoresForLevel(int level)
	{
		m_level = level;
		CommonSpace.instance.friendsManager.RequestScoresForLevel(level);
		ClearView();
	}
	
	public void UpdateView(int level, IList<LevelScoreData> scoreDataList)
	{
		print("UpdateView level=" + level + ", m_panel.IsVisible=" + m_panel.IsVisible + ", m_level=" + m_level + ", m_panel.Parent.IsVisible=" + m_panel.Parent.IsVisible);
		
		// Drops results for any level other than the last one requested, and any that arrive while
		// the parent is hidden.
		if(level != m_level || !m_panel.Parent.IsVisible) return;
		
		// Starts transparent, so rows are built and arranged before ShowPanel fades the panel from
		// 0 to 1.
		m_panel.Opacity = 0;
		m_panel.Show();
		
		scoreDataList = AddMyScore(level, scoreDataList);
		
		print("UpdateView " + scoreDataList.Count);
		
		FriendsStorage friendsStorage = CommonSpace.instance.friendsManager.socialStorage;
		string m_myId = friendsStorage.myId;
		
		ClearView();
		
		m_scrollPanel.SuspendLayout();
		for(int i=0; i < scoreDataList.Count; i++)
		{
			LevelScoreData levelScore = scoreDataList[i];
			
			Friend friend = friendsStorage.FindFriend(levelScore.socialId);
			print("UpdateView Friend " + levelScore.socialId + " : " + friend);
			// A score whose social id has no Friend entry gets no row, and this includes the
			// player's own score if storage cannot find it.
			if(friend != null)
			{
				dfControl c = AddFriendView(levelScore, friend);
				
				if(friend.id == m_myId) m_meControl = c;
			}
		}
		m_scrollPanel.ResumeLayout();
		
		StartCoroutine(ArrangeScrollPanel());
	}
	
	IList<LevelScoreData> AddMyScore(int level, IList<LevelScoreData> scoreDataList)
	{
		string myId = CommonSpace.instance.friendsManager.socialStorage.myId;
		int myScore = Mathf.RoundToInt(CommonSpace.instance.levelsRubySystem.GetScoreForLevel(level));
		
		LevelScoreData myLevelScore = new LevelScoreData(myId, myScore);
		
		IList<LevelScoreData> scoreDataListAdds = new List<LevelScoreData>(scoreDataList);
		bool insert = false;
		// The list is treated as descending. The player's entry goes right after the last entry
		// with a higher score, so ties place the player first. For example, with scores 900, 500,
		// 100 and the player at 300, the scan stops at 500 and inserts at index 2. If no score is
		// higher, the entry goes to the front.
		for(int i=scoreDataListAdds.Count - 1; i >= 0; i--)
		{
			LevelScoreData lsd = scoreDataListAdds[i];
			if(myLevelScore.score < lsd.score)
			{
				scoreDataListAdds.Insert(i + 1, myLevelScore);
				insert = true;
				break;
			}
		}
		if(!insert)
		{
			scoreDataListAdds.Insert(0, myLevelScore);
		}
		
		return scoreDataListAdds;
	}
	
	void ClearView()
	{
		m_scrollPanel.SuspendLayout();
		// Walks backwards, so removing a control does not shift the indices still to be visited.
		for(int i=m_scrollPanel.Controls.Count - 1; i >= 0; i--)
		{
			dfControl c = m_scrollPanel.Controls[i];
			if(c.Tag == TAG)
			{
				m_scrollPanel.RemoveControl(c);
				Destroy(c.gameObject);
			}
		}
		m_scrollPanel.Reset();
		m_scrollPanel.ResumeLayout();
	}
	
	dfControl AddFriendView(LevelScoreData lsd, Friend sp)
	{
		dfControl c = m_scrollPanel.AddPrefab(friendLevelScorePrefab) as dfButton; 
		PositionControl(c);
		c.Tag = TAG;
		
		UpdateScore(c, lsd.score);
		
		UpdatePicture(c, sp.pictureUrl);
		UpdateFirstName(c, sp.firstName);
		UpdateLastName(c, sp.lastName);
		
		return c;
	}
	
	void PositionControl(dfControl c)
	{
		int leftMargin = 1;
		int rightMargin = 1;
		
		// Rows sit side by side with a 1-unit margin on each side. For example, width 80 at ZOrder
		// 2 gives x = 82 * 2 + 1 = 165.
		c.RelativePosition = new Vector2((c.Width + leftMargin + rightMargin) * c.ZOrder + leftMargin, 0);
	}

	void UpdatePicture(dfControl c, string pictureUrl)
	{		
		c.Find<dfWebSprite>(WebSprite).URL = pictureUrl;
	}
	
	void UpdateFirstName(dfControl c, string firstName)
	{		
		c.Find<dfLabel>(LabelFirstName).Text = firstName;
	}
	
	void UpdateLastName(dfControl c, string lastName)
	{		
		c.Find<dfLabel>(LabelLastName).Text = lastName;
	}
	
	void UpdateScore(dfControl c, int score)
	{		
		c.Find<dfLabel>(LabelScore).Text = score.ToString();
	}
	
	System.Collections.IEnumerator ArrangeScrollPanel()
	{
		// Scrolling and measuring happen after the frame in which the rows were added, and the
		// fade-in waits one more frame.
		yield return new WaitForEndOfFrame();
		
		if(m_meControl != null)
		{
			m_scrollPanel.ScrollIntoView(m_meControl);
		}
		
		ShowHideScrollbar();
		
		if(!m_scrollPanel.HorzScrollbar.IsVisible)
		{
			m_scrollPanel.CenterChildControls();
		}
		
		yield return new WaitForEndOfFrame();
		
		ShowPanel();
	}
	
	void ShowHideScrollbar()
	{
		bool visible = false;
		
		// The last child's right edge is the content width. For example, x 165 plus width 80 gives
		// 245, and the scrollbar shows only when its ScrollSize is below that.
		if(m_scrollPanel.Controls.Count > 0)
		{
			dfControl lastControl = m_scrollPanel.Controls[m_scrollPanel.Controls.Count - 1];
			float m_max = lastControl.RelativePosition.x + lastControl.Width;
			visible = m_scrollPanel.HorzScrollbar.ScrollSize < m_max;
			m_scrollPanel.HorzScrollbar.MaxValue = m_max;
		}
		
		m_scrollPanel.HorzScrollbar.IsVisible = visible;
	}
	
	void ShowPanel()
	{
		// Cancels any tween still running on the panel before fading in.
		LeanTween.cancel(m_panel.gameObject);
		LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, 0, 1, 0.5f).setOnUpdateParam(m_panel);
	}
	
	public void HidePanel()
	{			
		// A hidden panel is cleaned up at once; otherwise CleanUp runs when the fade to 0
		// completes.
		if(m_panel.IsVisible)
		{
			LeanTween.cancel(m_panel.gameObject);
			LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, 1, 0, 0.5f).setOnUpdateParam(m_panel)
				.setOnComplete(CleanUp);
		}
		else
		{
			CleanUp();
		}
	}
	
	void CleanUp()
	{
		m_panel.IsVisible = false;
		
		m_scrollPanel.SuspendLayout();
		for(int i=m_scrollPanel.Controls.Count - 1; i >= 0; i--)
		{
			dfControl c = m_scrollPanel.Controls[i];
			if(c.Tag == TAG)
			{
				m_scrollPanel.RemoveControl(c);
				Destroy(c.gameObject);
			}
		}
		m_scrollPanel.ResumeLayout();
		
		// Forgets the player's row, so a later visibility change does not scroll to a destroyed
		// control.
		m_meControl = null;
	}
}
