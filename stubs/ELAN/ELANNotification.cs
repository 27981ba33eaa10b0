// Stand-in for the ELAN local notifications plugin, not the library itself: notifications are written to the log.
using UnityEngine;

public enum EnumTimeType
{
	Second
}

/// <summary>One local notification; send and cancel are logged.</summary>
public class ELANNotification
{
	public string message;
	public string title;
	public int repetition;
	public int delay;
	public bool useSound;
	public bool useVibration;
	public EnumTimeType delayTypeTime;
	public int ID;
	public string fullClassName;

	public void send()
	{
		Debug.Log("[ELAN] notification " + ID + " in " + delay + " " + delayTypeTime + ": " + title + " - " + message);
	}

	public void cancel()
	{
		Debug.Log("[ELAN] cancel notification " + ID);
	}
}
