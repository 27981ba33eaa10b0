/*
 * Runs the player's social-network session and friend leaderboard for one network, chosen in the
 * constructor, with Google Play, Facebook and VKontakte branches. Init and login callbacks meet in
 * OnInitComplete, which stores the user id in FriendsStorage, starts a friends request and loads
 * the player's own records through m_dbParse. Each friends callback fills the storage through that
 * network's parser, then requests scores and refreshes the menu views. TryRequestData and Update
 * are polled from outside (FriendsUpdater does this): they re-request data when timers expire and
 * finish a pending logout. m_isFriendsRequesting stops a second friends or picture request from
 * starting while one is pending.
 */
using System;
using System.Collections.Generic;
using Facebook;
using UnityEngine;

public class FriendsManager  {

	public const string GP = "GP"; // Google Play
	public const string FBOOK = "FB"; // Facebook
	public const string VK = "VK"; // VKontakte

	/// <summary>
	/// These are added to Time.time to set the next forced refresh in TryRequestData; Google Play
	/// friends are refreshed far less often than the other networks.
	/// </summary>
	private const float GET_FRIENDS_GP_INTERVAL_SEC = 3 * 60 * 60; // 3 hours
	private const float GET_FRIENDS_INTERVAL_SEC = 10 * 60; // 10 minutes
	private const float GET_SCORES_INTERVAL_SEC = 3 * 60; // 3 minutes

	private bool m_isLoggingIn;
	private bool m_isLoggedIn;
	/// <summary>
	/// Set by Logout and polled by Update until the SDK itself reports logged out; only then does
	/// OnLogoutComplete clear the data.
	/// </summary>
	private bool m_waitLogout;
	private bool m_isInitialized;
	/// <summary>
	/// Becomes false while a Facebook score post or delete is pending; InitScoreUpdated turns it
	/// true only when no score is queued in Backup.
	/// </summary>
	private bool m_isScoreUpdated;
	private bool m_isFriendsRequesting;
	private bool m_isScoresRequesting;
	/// <summary>
	/// Both timers are only meaningful after the first request; until data is received,
	/// TryRequestData requests regardless of them.
	/// </summary>
	private float m_getNextFriendsTime;
	private float m_getNextScoresTime;

	private FriendsStorage m_friendsStorage;

	// parsers
	private FBFriendParser m_fbFriendParser;
	private VKFriendParser m_vkFriendParser;
	private GPFriendParser m_gpFriendParser;
	private DBParse m_dbParse;

	/// <summary>
	/// Compared against the three distinct constants, so exactly one of the m_is* flags below is
	/// true when it holds GP, FB or VK.
	/// </summary>
	private string m_network;
	private bool m_isGP;
	private bool m_isFB;
	private bool m_isVK;

	private GPlay m_gPlay;

	public FriendsManager() {
		// Every network branch in the class is selected by the flags derived here, so this one
		// assignment decides which SDK is used.
		m_network = GP; // FBOOK, VK, GP
		m_isGP = (m_network == GP);
		m_isFB = (m_network == FBOOK);
		m_isVK = (m_network == VK);

		m_gPlay = new GPlay();
		m_dbParse = new DBParse(m_isFB, m_isVK, m_isGP);
		m_friendsStorage = new FriendsStorage();
		
		// Init runs last because it uses m_gPlay, the storage and m_dbParse; on Google Play it
		// starts Login at once.
		Init();
	}

	public GPlay gPlay {
		get {
			return m_gPlay;
		}
	}

	public FriendsStorage storage {
		get {
			return m_friendsStorage;
		}
	}

	public bool isGP {
		get {
			return m_isGP;
		}
	}

	public bool isFB {
		get {
			return m_isFB;
		}
	}

	public bool isVK {
		get {
			return m_isVK;
		}
	}



	/// <summary>
	/// Only the parser for the active network is created; the others stay null, which is why
	/// GetParser must pick by the same flags. A failed Facebook init is logged and leaves
	/// m_isInitialized false, so Login then returns early.
	/// </summary>
	private void Init() {
		if (m_isGP) {
			m_gpFriendParser = new GPFriendParser();
			Login();
		} else if (m_isFB) {
			m_fbFriendParser = new FBFriendParser();
			try {
				FB.Init(OnFacebookInitComplete);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		} else if (m_isVK) {
			m_vkFriendParser = new VKFriendParser();
			VKCommunicator.Instance.EnsureInitialized(OnVKontakteInitComplete);
		}
	}

	/// <summary>
	/// Needs myId, which OnInitComplete or OnFacebookLogin set at login.
	/// </summary>
	public void UpdateLevelDate(int level) {
		if (isLoggedIn) {
			m_dbParse.SaveDate(m_friendsStorage.myId, level);
		}
	}

	/// <summary>
	/// The combined score goes into Backup even when logged out, so TryUpdateScore can send it
	/// later; when logged in it is also saved, written to the player's own entry and shown.
	/// </summary>
	public void UpdatePassedLevel(int levelNum, int totalRubies) {
		int score = Friend.ToScore(levelNum, totalRubies);
		Backup.instance.socialScoreForUpdate = score;
		Debug.Log("UpdatePassedLevel " + levelNum + ", " + totalRubies + ", " + score + ", " + isLoggedIn);
		if (isLoggedIn) {
			m_dbParse.SaveLevel(m_friendsStorage.myId, levelNum, totalRubies);
			m_friendsStorage.SetMyScore(score);
			UpdateFriendsView();
		}
	}

	/// <summary>
	/// Unlike UpdatePassedLevel, this touches neither Backup nor m_dbParse; only the player's local
	/// entry and the views change.
	/// </summary>
	public void UpdateMyPassedLevel(int levelNum, int totalStars) {
		if (isLoggedIn) {
			int score = Friend.ToScore(levelNum, totalStars);
			m_friendsStorage.SetMyScore(score);
			UpdateFriendsView();
		}
	}

	public void ResetLevelScores() {
		m_dbParse.ResetPassedScores();
	}

	public bool IsAllLoaded() {
		return m_friendsStorage.isFriendsReceived && m_friendsStorage.isScoresReceived;
	}

	/// <summary>
	/// Resends the score queued in Backup; a negative value means nothing is queued. FromScore
	/// splits the combined score back into level and stars before SaveLevel.
	/// </summary>
	public void TryUpdateScore() {
		if (isLoggedIn && m_dbParse.isScoreUpdated) {
			int score = Backup.instance.socialScoreForUpdate;
			if (score >= 0) {  // > -1
				int levelNum;
				int totalStars;
				Friend.FromScore(score, out levelNum, out totalStars);
				m_dbParse.SaveLevel(m_friendsStorage.myId, levelNum, totalStars);
			}
		}
	}

	public void UpdateLevelsScores(LevelsRubySystem levelsStarsSystem) {
		m_dbParse.UpdateLevelsScores(m_friendsStorage.myId, levelsStarsSystem);
	}

	/// <summary>
	/// Asks the SDK directly, whereas m_isLoggedIn is the cached state; returns false when no
	/// network flag is set.
	/// </summary>
	private bool IsNetLoggedIn() {
		if (m_isGP) {
			return m_gPlay.isLoggedIn;
		} else if (m_isFB) {
			return FB.IsLoggedIn;
		} else if (m_isVK) {

			return VKCommunicator.Instance.isLoggedIn;
		}
		return false;
	}

	public void Update() {
		if (m_waitLogout) {
			if (!IsNetLoggedIn()) {
				OnLogoutComplete();
			}
		}
	}

	/// <summary>
	/// Example on Facebook: friends requested at Time.time 100 set the next friends time to 700, so
	/// calls before 700 skip friends unless none were received yet. Scores follow the same rule
	/// with a 180-second step.
	/// </summary>
	public void TryRequestData() {
		if (isLoggedIn) {
			if (!m_friendsStorage.isFriendsReceived || Time.time >= m_getNextFriendsTime) {
				RequestFriends();
			}
			if (!m_friendsStorage.isScoresReceived || Time.time >= m_getNextScoresTime) {
				RequestScoresFromParse();
			}
		}
	}

	/// <summary>
	/// On Google Play the first call runs Init and later calls run LogIn; both callbacks clear
	/// m_isLoggingIn and pass m_gPlay.myId to OnInitComplete. Facebook needs a finished init and
	/// logs in from the FB.Init callback. VKontakte has no branch here.
	/// </summary>
	public void Login() {
		if (m_isGP) {
			if (isLoggedIn || m_isLoggingIn) {
				return;
			}
			m_isLoggingIn = true;
			if (!m_isInitialized) {
				m_gPlay.Init(true, delegate(bool success) {
					m_isLoggingIn = false;
					OnInitComplete(m_gPlay.myId, success);
				});
			} else {
				m_gPlay.LogIn(false, delegate(bool success) {
					m_isLoggingIn = false;
					OnInitComplete(m_gPlay.myId, success);
				});
			}
		} else if (m_isFB) {
			if (!m_isInitialized || m_isLoggingIn || m_isLoggedIn) {
				return;
			}
			m_isLoggingIn = true;
			FB.Init(OnFacebookInitCompleteAndLogIn);
		}
	}

	/// <summary>
	/// The cached login flag drops at once, but stored data stays until Update sees the SDK logged
	/// out and calls OnLogoutComplete. A failed Facebook logout is only logged and leaves the flags
	/// as they were.
	/// </summary>
	public void Logout() {
		if (m_isGP) {
			if (!m_isLoggedIn) {
				return;
			}
			m_gPlay.LogOut();
			m_isLoggedIn = false;
			m_waitLogout = true;
		}
		if (m_isFB) {
			if (!m_isInitialized || !m_isLoggedIn) {
				return;
			}
			try {
				FB.Logout();
				m_isLoggedIn = false;
				m_waitLogout = true;
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
	}

	#region Getters / Setters

	public bool isInitialized {
		get { return m_isInitialized; }
	}
	public bool isLoggingIn {
		get { return m_isLoggingIn; }
	}
	public bool isLoggedIn {
		get { return m_isLoggedIn; }
	}
	public FriendsStorage socialStorage {
		get { return m_friendsStorage; }
	}

	#endregion Getters / Setters

	#region GooglePlay

	private void OnGooglePlayPeaple(IList<Friend> friends) {
		// Cleared before the login check, so a reply that arrives after logout cannot block later
		// requests.
		m_isFriendsRequesting = false;
		if (!isLoggedIn) {
			return;
		}
		m_gpFriendParser.SetPeople(m_friendsStorage, friends);
		RequestScoresFromParse();
		UpdateFriendsView();
	}
	#endregion GooglePlay

	#region VKontakte

	private void OnVKontakteInitComplete(bool success, string applicationId, string viewerId) {
		OnInitComplete(viewerId, success);
	}

	private void OnVKontakteMeAndFriends(string type, bool success, Dictionary<string, VKUserData> users, System.Object tag) {
		
		m_isFriendsRequesting = false;
		if (!m_isLoggedIn) {
			return;
		}
		m_vkFriendParser.SetFriends(m_friendsStorage, users);
		RequestScoresFromParse();
		UpdateFriendsView();
	}
	#endregion

	/// <summary>
	/// Rereads the SDK state rather than assuming false. Clearing the storage drops friends and
	/// both received flags but keeps myId.
	/// </summary>
	public void OnLogoutComplete() {
		m_waitLogout = false;
		m_isLoggingIn = false;
		m_isLoggedIn = IsNetLoggedIn();
		m_friendsStorage.Clear();
		m_dbParse.RemoveMyObject();
		UpdateView();
		UpdateFriendsView();
	}

	/// <summary>
	/// Only moves from false to true: true when Backup holds no queued score (negative value).
	/// </summary>
	private void InitScoreUpdated() {
		if (!m_isScoreUpdated) {
			m_isScoreUpdated = (Backup.instance.socialScoreForUpdate < 0);
		}
	}

	#region Facebook

	private void OnFacebookInitComplete() {
		OnInitComplete(FB.UserId, FB.IsLoggedIn);
	}

	private void OnFacebookInitCompleteAndLogIn() {
		// Reports the init state first, then opens the Facebook login; the result arrives in
		// OnFacebookLogin.
		OnInitComplete(FB.UserId, FB.IsLoggedIn);
		FB.Login(string.Empty, OnFacebookLogin);
	}

	/// <summary>
	/// m_isInitialized becomes true even on failure, so a later Google Play Login uses LogIn
	/// instead of Init. myId is set before RequestFriends because the Google Play branch looks up
	/// the player's own entry by that id.
	/// </summary>
	private void OnInitComplete(string userId, bool isLoggedIn) {
		m_isInitialized = true;
		m_isLoggedIn = isLoggedIn;
		if (m_isLoggedIn) {
			InitScoreUpdated();
			m_friendsStorage.myId = userId;
			RequestFriends();
			m_dbParse.LoadMyObject(userId);
			m_dbParse.LoadMyScoresObject(userId, CommonSpace.instance.levelsRubySystem);
			UpdateView();
		}
	}

	/// <summary>
	/// Mirrors OnInitComplete for the interactive Facebook login, but shows a login error on
	/// failure and reports the login to analytics in player builds.
	/// </summary>
	private void OnFacebookLogin(FBResult result) {
		m_isLoggingIn = false;
		m_isLoggedIn = FB.IsLoggedIn;
		UpdateView();
		if (!m_isLoggedIn) {
			// show ERROR: Can't log in.
			ShowLoginError();
		} else {
			InitScoreUpdated();
			m_friendsStorage.myId = FB.UserId;
			RequestFriends();
			m_dbParse.LoadMyObject(FB.UserId);
			m_dbParse.LoadMyScoresObject(FB.UserId, CommonSpace.instance.levelsRubySystem);
			if (Settings.isPlayerVersion) {
				CommonSpace.instance.backOffice.GameAnaliticsLoginFB();
			}
		}
	}

	private void OnFacebookFriends(FBResult result) {
		m_isFriendsRequesting = false;
		// The request flag is cleared first for the same reason as in the Google Play callback; a
		// null result is ignored.
		if (!m_isLoggedIn || result == null) {
			return;
		}
		Debug.Log("OnFriends: " + result.Error + ", " + result.Text);
		m_fbFriendParser.SetFriendsFromJson(m_friendsStorage, result.Text);
		RequestScoresFromParse();
		UpdateFriendsView();
	}

	private void OnFacebookScores(FBResult result) {
		m_isScoresRequesting = false;
		if (!m_isLoggedIn || result == null) {
			return;
		}
		m_fbFriendParser.UpdateScoresFromJson(m_friendsStorage, result.Text);
		UpdateFriendsView();
	}

	private void OnFacebookPictures(FBResult result) {
		// Picture requests share m_isFriendsRequesting with friends requests, so each blocks the
		// other.
		m_isFriendsRequesting = false;
		if (!m_isLoggedIn || result == null) {
			return;
		}
		m_fbFriendParser.UpdatePicturesFromJson(m_friendsStorage, result.Text);
		UpdateFriendsView();
	}

	void OnFacebookUpdateScore(FBResult result) {
		// Only on success: the queued score drops to -1 so TryUpdateScore stops resending it.
		if (result.Error == null) {
			m_isScoreUpdated = true;
			Backup.instance.socialScoreForUpdate = -1;
		}
	}

	void OnFacebookDeleteScore(FBResult result) {
		if (result.Error == null) {
			m_isScoreUpdated = true;
			Backup.instance.socialScoreForUpdate = -1;
		}
	}
	#endregion Facebook

	#region Parse

	/// <summary>
	/// Includes the player's own id; no in-flight guard here, and each call, including those from
	/// friends callbacks, pushes the next scores time 180 seconds ahead.
	/// </summary>
	private void RequestScoresFromParse() {
		IList<string> friendIds = m_friendsStorage.GetFriendIds(false); // include my id
		m_dbParse.LoadLevels(friendIds, this);
		m_getNextScoresTime = Time.time + GET_SCORES_INTERVAL_SEC;
	}

	/// <summary>
	/// Throws if no network flag is set; otherwise returns the parser Init created.
	/// </summary>
	private FriendParser GetParser() {
		if (m_isGP) {
			return m_gpFriendParser;
		} else if (m_isFB) {
			return m_fbFriendParser;
		} else if (m_isVK) {
			return m_vkFriendParser;
		} else {
			throw new Exception("Unknown network!!! (not GP, not FB, not VK)");
		}
	}

	/// <summary>
	/// Receives results from LoadLevels, which is given this manager; the active parser merges them
	/// into the storage.
	/// </summary>
	public void UpdateFriendsScores(IList<ScoreData> scoreDataList) {
		if (!isLoggedIn) {
			return;
		}
		
		GetParser().ScoresFromScoreData(m_friendsStorage, scoreDataList);
		UpdateFriendsView();
	}

	public void RequestScoresForLevel(int level) {
		if (!isLoggedIn) {
			return;
		}
		if (level > 0) {
			// Only levels above zero are queried, and the player's own id is left out of the list.
			m_dbParse.LoadLevelScores(level, m_friendsStorage.GetFriendIds(true), this); // skip my id
		}
	}

	public void UpdateLevelFriendsScores(int level, IList<LevelScoreData> scoreDataList) {
		if (!isLoggedIn) {
			return;
		}
		if (level > 0) {
			UpdateLevelScoresView(level, scoreDataList);
		}
	}
	#endregion Parse

	#region Facebook QUEUE

	/// <summary>
	/// For ids 1 and 2 the query is "SELECT uid, pic_square FROM user WHERE uid=1 OR uid=2",
	/// URL-escaped after /fql?q=. The flag is set only after FB.API returns without throwing.
	/// </summary>
	public void RequestPictureFor(IList<string> userIds) {
		if (m_isFriendsRequesting) {
			return;
		}
		if (m_isFB) {
			var sb = new System.Text.StringBuilder("SELECT uid, pic_square FROM user WHERE ");
			for (int i = 0, last = userIds.Count - 1; i <= last; i++) {
				sb.Append("uid=").Append(userIds[i]);
				if (i < last) {
					sb.Append(" OR ");
				}
			}
			
			string query = "/fql?q=" + WWW.EscapeURL(sb.ToString());

			try {
				FB.API(query, HttpMethod.GET, OnFacebookPictures);
				m_isFriendsRequesting = true;
			} catch (Exception e) {
				Debug.LogException(e);
				m_isFriendsRequesting = false;
			}
		}
	}

	/// <summary>
	/// On Facebook the query selects the player plus friends with is_app_user=1. On Google Play the
	/// player's own entry is added first if missing, so it exists before the people list arrives.
	/// </summary>
	private void RequestFriends() {
		if (m_isFriendsRequesting) {
			return;
		}
		if (m_isFB) {

			string query = "/fql?q=" + WWW.EscapeURL("SELECT uid, first_name, last_name, pic_square " + "FROM user WHERE (uid = me() OR uid IN (SELECT uid2 FROM friend WHERE uid1 = me())) AND is_app_user=1 ");

			try {
				FB.API(query, HttpMethod.GET, OnFacebookFriends);
				m_isFriendsRequesting = true;
				m_getNextFriendsTime = Time.time + GET_FRIENDS_INTERVAL_SEC;
			} catch (Exception e) {
				Debug.LogException(e);
				m_isFriendsRequesting = false;
			}
		} else if (m_isGP) {
			m_isFriendsRequesting = true;
			m_getNextFriendsTime = Time.time + GET_FRIENDS_GP_INTERVAL_SEC;
			if (m_friendsStorage.FindFriend(m_friendsStorage.myId) == null) {
				m_friendsStorage.AddFriend(m_gPlay.GetMe());
			}
			m_gPlay.RequestPeople(OnGooglePlayPeaple);
		} else if (m_isVK) {
			m_isFriendsRequesting = true;
			m_getNextFriendsTime = Time.time + GET_FRIENDS_INTERVAL_SEC;
			VKCommunicator.Instance.RequestMeAndAppFriends(OnVKontakteMeAndFriends, null);
		}
	}

	/// <summary>
	/// Reads all scores for the app, with m_isScoresRequesting keeping only one such request
	/// pending.
	/// </summary>
	private void RequestFacebookScores() {
		if (m_isScoresRequesting) {
			return;
		}
		string query = "/" + FB.AppId + "/scores?fields=user,score";
		
		try {
			FB.API(query, HttpMethod.GET, OnFacebookScores);
			m_isScoresRequesting = true;
		} catch (Exception e) {
			Debug.LogException(e);
			m_isScoresRequesting = false;
		}
	}

	/// <summary>
	/// A positive score is posted; zero or a negative score deletes the player's score.
	/// m_isScoreUpdated stays false until a callback reports success.
	/// </summary>
	private void RequestFacebookUpdateScore(int score) {
		m_isScoreUpdated = false;
		if (score > 0) {
			string query = "/" + FB.UserId + "/scores";
			try {
				FB.API(query, HttpMethod.POST, OnFacebookUpdateScore, new Dictionary<string, string>() { { "score", score.ToString() } });
			} catch (Exception e) {
				Debug.LogException(e);
			}
		} else {
			string query = "/" + FB.UserId + "/scores";
			try {
				FB.API(query, HttpMethod.DELETE, OnFacebookDeleteScore);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
	}


	#endregion Facebook


	#region Update Views

	/// <summary>
	/// Each view call is guarded by null checks, so it does nothing when the menu or that panel is
	/// not loaded.
	/// </summary>
	private void UpdateFriendsView() {
		if (MenuController.instance != null && MenuController.instance.dfFriends != null) {
			MenuController.instance.dfFriends.GetComponent<DFFriends>().UpdateFriendsView();
		}
		if (MenuController.instance != null && MenuController.instance.dfGame != null) {
			MenuController.instance.dfGame.GetComponent<DFGameEvents>().UpdateFriendsView();
		}
	}

	private void UpdateLevelScoresView(int level, IList<LevelScoreData> scoreDataList) {
		if (MenuController.instance != null && MenuController.instance.dfGame != null) {
			MenuController.instance.dfGame.GetComponent<DFGameEvents>().UpdateLevelScoresView(level, scoreDataList);
		}
	}

	private void UpdateView() {
		if (MenuController.instance != null && MenuController.instance.dfOptions != null) {
			MenuController.instance.dfOptions.GetComponent<DFOptions>().UpdateFBView();
		}
	}

	private void ShowLoginError() {
		if (MenuController.instance != null && MenuController.instance.dfFriends != null) {
			MenuController.instance.dfFriends.GetComponent<DFFriends>().ShowFBLoginError();
		}
		if (MenuController.instance != null && MenuController.instance.dfOptions != null) {
			MenuController.instance.dfOptions.GetComponent<DFOptions>().ShowFBLoginError();
		}
	}
	#endregion Update Views
}
