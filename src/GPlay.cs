/*
 * Wraps Google Play Games for sign-in, player identity, leaderboards and a paged friend list. The
 * friend list comes from Android Java calls made through a lazily created AndroidHelper.
 * RequestPeople stores one callback and asks for the first page. The nested proxy's onResult feeds
 * each page into a shared GPParser and closes the page buffer. It then either asks for the next
 * page with the returned token or hands the collected friends to the stored callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.Android;


public class GPlay {
  public const string LIDERBOARD_TOTAL_SCORE_ID = "LEADERBOARD_TOTAL_SCORE_ID_PLACEHOLDER";
  public const string LIDERBOARD_LEVEL_ID = "LEADERBOARD_LEVEL_ID_PLACEHOLDER";

  public GPlay() {
  }

  /// <summary>
  /// Turns plugin logging on or off, then tries a silent sign-in.
  /// </summary>
  public void Init(bool debugLogEnabled, Action<bool> callback) {
    GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = debugLogEnabled;
    LogIn(true, callback);
  }

  /// <summary>
  /// Passes silent to Authenticate. The result is logged, then forwarded only when a callback is
  /// given.
  /// </summary>
  public void LogIn(bool silent, Action<bool> callback) {
    GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(
      (bool success) => {
        UnityEngine.Debug.Log("GPlay.LogIn " + success);
        if (callback != null) {
          callback(success);
        }
      }, 
      silent);
  }

  public bool isLoggedIn {
    get {
      return GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated();
    }
  }

  public string myId {
    get {
      return GooglePlayGames.PlayGamesPlatform.Instance.GetUserId();
    }
  }

  public void LogOut() {
    GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
  }

  public void AchievementUI() {
    GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
  }

  public void LiderboardUI() {
    GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI();
  }

  public void LiderboardTotalScoreUI() {
    GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(LIDERBOARD_TOTAL_SCORE_ID);
  }

  public void LiderboardLevelUI() {
    GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(LIDERBOARD_LEVEL_ID);
  }
		
  public void PublicshTotalScore(long score, Action<bool> callback) {
    GooglePlayGames.PlayGamesPlatform.Instance.ReportScore(score, LIDERBOARD_TOTAL_SCORE_ID, callback);
  }

  public void PublishLevel(int level, Action<bool> callback) {
    GooglePlayGames.PlayGamesPlatform.Instance.ReportScore(level, LIDERBOARD_LEVEL_ID, callback);
  }

  /// <summary>
  /// Returns the Friend at once. The picture URL is requested after a 0.01 second delay and set
  /// whenever it arrives, so pictureUrl may still be unset when callers first read it.
  /// </summary>
  public Friend GetMe() {
    Friend me = new Friend(myId);
    me.isPlayingFriend = true;
    me.SetDisplayName(GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName());
    LeanTween.delayedCall(0.01f, () => 
    {
      this.GetMyPictureUrl((string url) => me.pictureUrl = url);
    });
    return me;
  }

  /// <summary>
  /// The callback runs only if the helper reports a connection on the UI thread; otherwise it is
  /// never invoked.
  /// </summary>
  public void GetMyPictureUrl(Action<string> callback) {
    if (callback == null) {
      return;
    }
    CreateAndroidHelper();
    m_androidHelper.RunOnUiThread(
      () => {
        bool isConnected = m_androidHelper.IsConnected();
        UnityEngine.Debug.Log("Request My Picture Url: isConnected " + isConnected);
        if (isConnected) {
          UnityEngine.Debug.Log("Request My Picture Url...");
          // The using block disposes the Java person object once its image URL has been read.
          using (AndroidJavaObject androidJavaObject = m_androidHelper.CallGmsApi<AndroidJavaObject>("plus.Plus", "PeopleApi", "getCurrentPerson")) {
            string pictureUrl = androidJavaObject.Call<AndroidJavaObject>("getImage").Call<string>("getUrl");
            UnityEngine.Debug.Log("my pictureUrl " + pictureUrl);
            callback(pictureUrl);
          }
        }
      });
  }

  public void ResetLiderboards() {
  }

  private AndroidHelper m_androidHelper;
  private GPParser m_gpParser;
  public bool IsConnected() {
    CreateAndroidHelper();
    return m_androidHelper.IsConnected();
  }
    
  /// <summary>
  /// Only one pending friend request callback is kept, so a second RequestPeople replaces the first
  /// one.
  /// </summary>
  private Action<IList<Friend>> m_callback;
    
  public void RequestPeople(Action<IList<Friend>> callback) {
    m_callback = callback;
    RequestPeoplePage(null);
  }

  /// <summary>
  /// Both helper and parser must exist before the UI-thread call, because the proxy reads the
  /// parser through its owner when results arrive.
  /// </summary>
  public void RequestPeoplePage(string token) {
    CreateAndroidHelper();
    CreateParser();
    m_androidHelper.RunOnUiThread(() => {
      UnityEngine.Debug.Log("RequestPeople...");
      m_androidHelper.CallGmsApiWithResult("plus.Plus", "PeopleApi", "loadVisible", new OnPeoplesLoadedResultProxy(this), token);
      UnityEngine.Debug.Log("RequestPeople call made.");
    });
  }

  public GPParser gpParser {
    get {
      return m_gpParser;
    }
  }

  public Action<IList<Friend>> callback {
    get {
      return m_callback;
    }
  }

  private void CreateAndroidHelper() {
    if (m_androidHelper == null) {
      m_androidHelper = new AndroidHelper();
    }
  }

  private void CreateParser() {
    if (m_gpParser == null) {
      m_gpParser = new GPParser();
    }
  }

  /// <summary>
  /// Implements the Java ResultCallback interface; the Java side calls onResult with each loaded
  /// page of people.
  /// </summary>
  public class OnPeoplesLoadedResultProxy : AndroidJavaProxy {
    GPlay m_owner;
    internal OnPeoplesLoadedResultProxy(GPlay owner) : base("com.google.android.gms.common.api.ResultCallback") {
            m_owner = owner;
        }

        public void onResult(AndroidJavaObject result) {
            UnityEngine.Debug.Log("OnLoadFriendsLoadedResultProxy invoked");
            UnityEngine.Debug.Log("    result=" + result);
      int statusCode = JavaUtil.GetStatusCode(result);
      AndroidJavaObject peopleBuffer = JavaUtil.CallNullSafeObjectMethod(result, "getPersonBuffer");
      UnityEngine.Debug.Log("friend load finished.");
      // The buffer is parsed only for these three status codes. Other codes are just logged, but
      // the paging decision below still runs.
      if (statusCode == 0 || statusCode == 3 || statusCode == 5) {
          UnityEngine.Debug.Log("Processing friend buffer.");
        m_owner.gpParser.ProcessBuffer(peopleBuffer);
      } else {
                UnityEngine.Debug.Log("Failed to load friend, status code " + statusCode);
      }
            
      string nextPageToken = result.Call<string>("getNextPageToken");
      UnityEngine.Debug.Log("getNextPageToken : " + nextPageToken);
      UnityEngine.Debug.Log("count : " + m_owner.gpParser.count);
      UnityEngine.Debug.Log("Closing friend buffer.");
      // The buffer is closed and disposed after parsing, whatever the status, to release the Java
      // resources.
      if (peopleBuffer != null) {
        peopleBuffer.Call("close");
        peopleBuffer.Dispose();
      }
      // Fetching continues only while the parser's limit isn't reached, it holds at least one
      // friend and a token was returned. Otherwise the friends go to the callback and the parser
      // is reset for the next request.
      if (!m_owner.gpParser.isLimitReached && m_owner.gpParser.count > 0 && !string.IsNullOrEmpty(nextPageToken)) {
        m_owner.RequestPeoplePage(nextPageToken);
      } else if (m_owner.callback != null) {
        m_owner.callback(m_owner.gpParser.friends);
        m_owner.gpParser.CleanUp();
      }
        }
  }
}
