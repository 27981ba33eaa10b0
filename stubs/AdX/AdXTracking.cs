// Stand-in for the AdX tracking plugin, not the library itself: events are written to the log.
using UnityEngine;

/// <summary>Install and conversion events; each is logged.</summary>
public static class AdXTracking
{
	public static void SendAdXEvent(string clientId, string eventName, string data, string currency)
	{
		Debug.Log("[AdX] " + eventName + " " + data + " " + currency);
	}

	public static void reportAppOpen(string clientId, string appleItunesId)
	{
		Debug.Log("[AdX] app open");
	}
}
