// Stand-in for the GameAnalytics Unity SDK, not the library itself: events are written to the log.
using UnityEngine;

/// <summary>Design and business events and the settings the game gives; each is logged.</summary>
public static class GA
{
	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName)
			{
				Debug.Log("[GA] design " + eventName);
			}

			public static void NewEvent(string eventName, float value)
			{
				Debug.Log("[GA] design " + eventName + " = " + value);
			}
		}

		public static class Business
		{
			public static void NewEvent(string eventName, string currency, int amount)
			{
				Debug.Log("[GA] business " + eventName + " " + amount + " " + currency);
			}
		}
	}

	public static class SettingsGA
	{
		public static string Build
		{
			set { Debug.Log("[GA] build " + value); }
		}

		public static void SetKeys(string gameKey, string secretKey)
		{
			Debug.Log("[GA] keys set");
		}
	}
}
