using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Game event log. Log adds one line of key=value pairs with the UTC time to the batch file
/// under persistentDataPath, so entries survive a restart; Send hands the batch to the debug
/// log and starts a new one.
/// </summary>
public class GameLog : MonoBehaviour
{
	public const string FILE_NAME = "gamelog.txt";

	static string filePath
	{
		get { return Path.Combine(Application.persistentDataPath, FILE_NAME); }
	}

	/// <summary>
	/// Arguments are key, value, key, value...; a key without a value is written alone.
	/// </summary>
	public void Log(params object[] keyValuePairs)
	{
		StringBuilder line = new StringBuilder(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
		for (int i = 0; i < keyValuePairs.Length; i += 2)
		{
			line.Append(' ').Append(keyValuePairs[i]);
			if (i + 1 < keyValuePairs.Length)
			{
				line.Append('=').Append(Convert.ToString(keyValuePairs[i + 1], CultureInfo.InvariantCulture));
			}
		}
		File.AppendAllText(filePath, line.ToString() + "\n");
	}

	/// <summary>
	/// An empty batch sends nothing.
	/// </summary>
	public void Send()
	{
		if (!File.Exists(filePath))
		{
			return;
		}
		string batch = File.ReadAllText(filePath);
		File.Delete(filePath);
		Debug.Log("GameLog.Send\n" + batch.TrimEnd('\n'));
	}
}
