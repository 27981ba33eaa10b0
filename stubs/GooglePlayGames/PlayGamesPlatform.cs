// Stand-in for Google Play Games for Unity, not the library itself: sign-in as the player named by GAME_PLAYER.
using System;
using UnityEngine;

namespace GooglePlayGames
{
	/// <summary>
	/// Sign-in succeeds as the player named by the environment variable GAME_PLAYER (the name is also
	/// the player id) and fails when it is unset. Answers come on a later frame, on the game thread.
	/// Score reports and the achievements and leaderboard screens are only logged.
	/// </summary>
	public class PlayGamesPlatform
	{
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
			PlayGamesHelperObject.RunOnGameThread(() =>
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
			PlayGamesHelperObject.RunOnGameThread(() => callback(success));
		}
	}

	/// <summary>Runs queued answers in Update, all that are due each frame.</summary>
	internal class PlayGamesHelperObject : MonoBehaviour
	{
		static PlayGamesHelperObject s_instance;
		readonly System.Collections.Generic.List<Action> m_queue = new System.Collections.Generic.List<Action>();

		internal static void RunOnGameThread(Action action)
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("PlayGamesHelperObject");
				go.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<PlayGamesHelperObject>();
			}
			lock (s_instance.m_queue)
			{
				s_instance.m_queue.Add(action);
			}
		}

		void Update()
		{
			Action[] due;
			lock (m_queue)
			{
				due = m_queue.ToArray();
				m_queue.Clear();
			}
			foreach (Action action in due)
			{
				action();
			}
		}
	}
}
