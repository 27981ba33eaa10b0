// Stand-in for Google Play Games for Unity, not the library itself: sign-in as the player named by GAME_PLAYER.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
	/// <summary>
	/// Sign-in succeeds as the player named by the environment variable GAME_PLAYER (the name is also
	/// the player id) and fails when it is unset; it answers after SIGN_IN_SECONDS of game time, as a
	/// round trip to the service takes a while. Other answers come in the next Update of a hidden helper
	/// object, on the game thread. Score reports and the achievements and leaderboard screens are only
	/// logged.
	/// </summary>
	public class PlayGamesPlatform
	{
		const float SIGN_IN_SECONDS = 3f;
		static readonly PlayGamesPlatform s_instance = new PlayGamesPlatform();
		string m_player;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return s_instance; }
		}

		public void Authenticate(Action<bool> callback, bool silent)
		{
			string player = Environment.GetEnvironmentVariable("GAME_PLAYER");
			if (DebugLogEnabled)
			{
				Debug.Log("[Play Games] Authenticate silent=" + silent);
			}
			PlayGamesHelperObject.RunOnGameThread(SIGN_IN_SECONDS, () =>
			{
				m_player = string.IsNullOrEmpty(player) ? null : player;
				Debug.Log(m_player != null ? "[Play Games] signed in as " + m_player : "[Play Games] sign-in failed: no GAME_PLAYER");
				callback(m_player != null);
			});
		}

		public bool IsAuthenticated()
		{
			return m_player != null;
		}

		/// <summary>Empty while nobody is signed in.</summary>
		public string GetUserId()
		{
			return m_player ?? string.Empty;
		}

		public string GetUserDisplayName()
		{
			return m_player ?? string.Empty;
		}

		public void SignOut()
		{
			Debug.Log("[Play Games] signed out " + m_player);
			m_player = null;
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("[Play Games] achievements screen");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("[Play Games] leaderboards screen");
		}

		public void ShowLeaderboardUI(string boardId)
		{
			Debug.Log("[Play Games] leaderboard screen " + boardId);
		}

		/// <summary>Reported when signed in; the callback hears whether it was.</summary>
		public void ReportScore(long score, string boardId, Action<bool> callback)
		{
			bool success = IsAuthenticated();
			Debug.Log("[Play Games] report score " + score + " to " + boardId + (success ? "" : " refused: not signed in"));
			PlayGamesHelperObject.RunOnGameThread(0f, () => callback(success));
		}
	}

	/// <summary>Runs queued answers in Update once their game time has come.</summary>
	internal class PlayGamesHelperObject : MonoBehaviour
	{
		static PlayGamesHelperObject s_instance;
		readonly List<KeyValuePair<float, Action>> m_queue = new List<KeyValuePair<float, Action>>();

		internal static void RunOnGameThread(float delaySeconds, Action action)
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("PlayGamesHelperObject");
				go.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<PlayGamesHelperObject>();
			}
			s_instance.m_queue.Add(new KeyValuePair<float, Action>(Time.time + delaySeconds, action));
		}

		void Update()
		{
			List<KeyValuePair<float, Action>> due = m_queue.FindAll(entry => entry.Key <= Time.time);
			m_queue.RemoveAll(entry => entry.Key <= Time.time);
			foreach (KeyValuePair<float, Action> entry in due)
			{
				entry.Value();
			}
		}
	}
}
