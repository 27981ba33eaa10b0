/*
 * Shows the friends list as a horizontal row of prefab controls inside a scroll panel, one per
 * friend, with level, stars, names and a web picture. Start wires up the panel and marks the view
 * dirty; callers then use SetNeedUpdate and UpdateView, which draws nothing until the storage
 * reports both friends and scores received. A map from friend id to control lets later updates
 * reuse rows: a full fill, a reorder when levels change, or in-place field updates. Each rebuild
 * ends in a coroutine that scrolls to the player's own row, sizes the scrollbar and fades the
 * panel in; HidePanel fades out and destroys the rows.
 */
using UnityEngine;
using System.Collections.Generic;


public class DFFriendsView : MonoBehaviour
{
  /// <summary>
  /// Set on every friend row this class creates, so removal and cleanup touch only those children
  /// of the scroll panel.
  /// </summary>
  const string TAG = "f";
  const string ScrollPanel = "ScrollPanel";
  const string LabelLevel = "LabelLevel";
  const string LabelStars = "LabelStars";
  const string LabelFirstName = "LabelFirstName";
  const string LabelLastName = "LabelLastName";
  const string WebSprite = "WebSprite";

  public GameObject prefabFriend;

  dfPanel m_panel;
  dfScrollPanel m_scrollPanel;
  /// <summary>
  /// Row whose friend id equals storage.myId; scrolled into view after each arrange, and null until
  /// found or after CleanUp.
  /// </summary>
  dfControl m_meControl;
  /// <summary>
  /// Entries outlive the temporary removals in UpdateView, so rows are reused; only CleanUp empties
  /// the map.
  /// </summary>
  IDictionary<string, dfControl> m_mapUserIdControl;

  bool m_isNeedUpdate;
  /// <summary>
  /// False until the first full fill and again after CleanUp, which selects the full-build branch
  /// in UpdateView.
  /// </summary>
  bool m_isFilled;

  FriendsModel m_friendsModel;


  void Start()

  {
    m_friendsModel = new FriendsModel();

    m_panel = GetComponent<dfPanel>();
    m_scrollPanel = m_panel.Find<dfScrollPanel>(ScrollPanel);
    m_mapUserIdControl = new Dictionary<string, dfControl>();

    m_scrollPanel.IsVisibleChanged += HandleIsVisibleChanged;

    SetNeedUpdate();
  }


  void HandleIsVisibleChanged(dfControl control, bool value)
  {
    if (value && m_meControl != null && m_scrollPanel.Controls.Contains(m_meControl))
    {
      m_scrollPanel.ScrollIntoView(m_meControl);
    }
  }


  public void SetNeedUpdate()
  {
    m_isNeedUpdate = true;
  }


  public void UpdateView()
  {
    // The dirty flag is consumed here, so one SetNeedUpdate gives at most one refresh, even if the
    // data is not ready yet.
    if (! m_isNeedUpdate)
    {
      return;
    }

    m_isNeedUpdate = false;

    FriendsStorage storage = CommonSpace.instance.friendsManager.storage;
    m_friendsModel.SetFriends(storage.GetFriendsForFriendsView(false));

    if (storage.isFriendsReceived && storage.isScoresReceived)
    {
      if (! m_panel.IsVisible)
      {
        // Shown at zero opacity so rows are laid out unseen; ShowPanel, run from
        // ArrangeScrollPanel, fades it in.
        m_panel.Opacity = 0;
        m_panel.Show();
      }

      if (! m_isFilled)
      {
        m_isFilled = true;
        m_scrollPanel.SuspendLayout();

        m_scrollPanel.Reset();

        // Rows are added in sorted order, and PositionControl places each by its ZOrder.
        foreach (Friend friend in m_friendsModel.GetFriendsSorted())
        {
          dfControl c = AddNewControl(friend);
          if (friend.id == storage.myId)
          {
            m_meControl = c;
          }
        }

        m_scrollPanel.ResumeLayout();
        StartCoroutine(ArrangeScrollPanel());

        m_friendsModel.ClearFlags();
      }
      else if (m_friendsModel.isLevelsChanged)
      {
        // Levels changed, so the order may differ: tagged rows are detached, not destroyed, and
        // re-added in the new sorted order, each existing row refreshed first; friends without a
        // row get a new one.
        m_scrollPanel.SuspendLayout();

        RemoveControlsTemporary();

        foreach (Friend friend in m_friendsModel.GetFriendsSorted())
        {
          dfControl c = null;
          if (m_mapUserIdControl.ContainsKey(friend.id))
          {
            c = m_mapUserIdControl[friend.id];
            c.zindex = -1;
            UpdateControl(c, friend);
            m_scrollPanel.AddControl(c);
            PositionControl(c);
          }
          else
          {
            c = AddNewControl(friend);
          }
        }

        m_scrollPanel.ResumeLayout();
        StartCoroutine(ArrangeScrollPanel());
        
        m_friendsModel.ClearFlags();
      }
      else
      {
        // No reorder needed: changed fields are written into existing rows, and ids of friends
        // without a row are collected for a picture request.
        IList<string> userIdsForPictures = new List<string>();
        foreach (Friend friend in m_friendsModel.GetFriends())
        {
          if (m_mapUserIdControl.ContainsKey(friend.id))
          {
            dfControl c = m_mapUserIdControl[friend.id];
            bool isModified = UpdateControl(c, friend);
            if (isModified)
            {
              c.Invalidate();
              friend.ClearFlags();
            }
          }
          else
          {
            userIdsForPictures.Add(friend.id);
            // Flags can be cleared at once, because AddNewControl below writes every field from
            // the current values.
            friend.ClearFlags();
          }
        }

        // New rows change the order, so it is rebuilt as in the levels branch, without refreshing
        // fields, which was done above.
        if (userIdsForPictures.Count > 0)
        {
          m_scrollPanel.SuspendLayout();

          RemoveControlsTemporary();

          foreach (Friend friend in m_friendsModel.GetFriendsSorted())
          {
            dfControl c = null;
            if (m_mapUserIdControl.ContainsKey(friend.id))
            {
              c = m_mapUserIdControl[friend.id];
              c.zindex = -1;
              m_scrollPanel.AddControl(c);
              PositionControl(c);
            }
            else
            {
              c = AddNewControl(friend);
            }
          }

          m_scrollPanel.ResumeLayout();
          StartCoroutine(ArrangeScrollPanel());

          CommonSpace.instance.friendsManager.RequestPictureFor(userIdsForPictures);
        }
      }
    }
  }


  void RemoveControlsTemporary()
  {
    // Walks backwards so removing a child does not shift the indices still to visit.
    for (int i = m_scrollPanel.Controls.Count - 1; i >= 0; i--)
    {
      dfControl c = m_scrollPanel.Controls[i];
      if (c.Tag == TAG)
      {
        m_scrollPanel.RemoveControl(c);
      }
    }

    m_scrollPanel.Reset();
  }

  
  dfControl AddNewControl(Friend u)
  {
    dfControl c = m_scrollPanel.AddPrefab(prefabFriend) as dfButton;
    PositionControl(c);

    m_mapUserIdControl[u.id] = c;
    c.Tag = TAG;

    // Every field is written here, whatever the friend's modified flags say.
    UpdateLevel(c, u.levelNum);
    UpdateStars(c, u.stars);
    UpdatePicture(c, u.pictureUrl);
    UpdateFirstName(c, u.firstName);
    UpdateLastName(c, u.lastName);

    return c;
  }


  void PositionControl(dfControl c)
  {
    const int h_dist = 2;
    const int v_dist = 2;

    // Example: width 100 and ZOrder 3 give x = (100 + 2 + 2) * 3 + 2 = 314; ZOrder 0 gives x = 2.
    c.RelativePosition = new Vector2((c.Width + h_dist + v_dist) * c.ZOrder + (h_dist), 0);
  }


  bool UpdateControl(dfControl c, Friend u)
  {
    // Writes only flagged fields and reports whether any was written; clearing the flags is left
    // to the caller.
    bool isModified = false;

    if (u.isModifiedFirstName)
    {
      UpdateFirstName(c, u.firstName);
      isModified = true;
    }

    if (u.isModifiedLastName)
    {
      UpdateLastName(c, u.lastName);
      isModified = true;
    }

    if (u.isModifiedPicture)
    {
      UpdatePicture(c, u.pictureUrl);
      isModified = true;
    }

    if (u.isModifiedLevel)
    {
      UpdateLevel(c, u.levelNum);
      isModified = true;
    }

    if (u.isModifiedStars)
    {
      UpdateStars(c, u.stars);
      isModified = true;
    }

    return isModified;
  }


  void UpdatePicture(dfControl c, string pictureUrl)
  {
    dfWebSprite sprite = c.Find<dfWebSprite>(WebSprite);
    sprite.URL = pictureUrl;
  }


  void UpdateFirstName(dfControl c, string firstName)
  {
    dfLabel label = c.Find<dfLabel>(LabelFirstName);
    label.Text = firstName;
  }


  void UpdateLastName(dfControl c, string lastName)
  {
    dfLabel label = c.Find<dfLabel>(LabelLastName);
    label.Text = lastName;
  }


  void UpdateStars(dfControl c, int stars)
  {
    dfLabel label = c.Find<dfLabel>(LabelStars);
    // Zero or negative stars hide the label and leave its old text.
    label.IsVisible = stars > 0;
    if (label.IsVisible)
    {
      label.Text = stars.ToString();
    }
  }


  void UpdateLevel(dfControl c, int level)
  {
    dfLabel label = c.Find<dfLabel>(LabelLevel);
    // levelNum is zero-based, so level 0 shows as "1".
    label.Text = (level + 1).ToString();
  }


  System.Collections.IEnumerator ArrangeScrollPanel()
  {
    // Runs after this frame's updates, so the rows added and the resumed layout are in place.
    yield return new WaitForEndOfFrame();

    if (m_meControl != null)
    {
      m_scrollPanel.ScrollIntoView(m_meControl);
    }

    ShowHideScrollbar();

    if (! m_scrollPanel.HorzScrollbar.IsVisible)
    {
      m_scrollPanel.CenterChildControls();
    }

    ShowPanel();
  }


  void ShowHideScrollbar()
  {
    bool isVisible = false;
    if (m_scrollPanel.Controls.Count > 0)
    {
      // The last child is taken as the rightmost row; x 314 and width 100 give maxVal 414, and the
      // scrollbar shows when ScrollSize is below that.
      dfControl lastChild = m_scrollPanel.Controls[m_scrollPanel.Controls.Count - 1];
      float maxVal = lastChild.RelativePosition.x + lastChild.Width;
      isVisible = m_scrollPanel.HorzScrollbar.ScrollSize < maxVal;
      m_scrollPanel.HorzScrollbar.MaxValue = maxVal;
    }

    m_scrollPanel.HorzScrollbar.IsVisible = isVisible;
  }


  void ShowPanel()
  {
    // Cancelling first also drops a pending fade-out, so its CleanUp will not run.
    LeanTween.cancel(m_panel.gameObject);
    // Fades from 0 to 1 over 0.5 seconds, handing each value and the panel to
    // Helper.DFUpdateOpacity.
    LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, 0.0f, 1.0f, 0.5f).setOnUpdateParam(m_panel);
  }


  public void HidePanel()
  {
    // Stops a pending refresh from refilling the list; SetNeedUpdate must be called again before
    // it shows.
    m_isNeedUpdate = false;
    
    if (m_panel.IsVisible)
    {
      LeanTween.cancel(m_panel.gameObject);
      LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, 1.0f, 0.0f, 0.5f).setOnUpdateParam(m_panel).setOnComplete(CleanUp);
    }
    else
    {
      CleanUp();
    }
  }


  void CleanUp()
  {
    m_friendsModel.Clear();
    m_panel.IsVisible = false;

    m_scrollPanel.SuspendLayout();

    // Unlike RemoveControlsTemporary, rows are destroyed here, so the id map and own row are
    // cleared with them.
    for (int i = m_scrollPanel.Controls.Count - 1; i >= 0; i--)
    {
      dfControl c = m_scrollPanel.Controls[i];
      if (c.Tag == TAG)
      {
        m_scrollPanel.RemoveControl(c);
        Destroy(c.gameObject);
      }
    }

    m_scrollPanel.ResumeLayout();

    m_mapUserIdControl.Clear();
    m_meControl = null;
    m_isFilled = false;
  }
}
