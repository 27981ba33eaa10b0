// Stand-in for the Unity engine (UnityEngine), not the engine itself: Application, AsyncOperation, Debug, PlayerPrefs, Resources, TextAsset, WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>The folder named by the environment variable GAME_DATA (default ./data under the working directory), created on demand.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA");
				path = Path.GetFullPath(string.IsNullOrEmpty(path) ? "data" : path);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Loads a registered scene over some frames (progress rises to 0.9, then the scene loads).</summary>
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoadAsync(name); }

		/// <summary>Sends OnApplicationQuit and tells the host to stop.</summary>
		public static void Quit()
		{
			if (Engine.quitRequested) return;
			Engine.quitRequested = true;
			Engine.SendToAll("OnApplicationQuit", null);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal float m_progress;
		internal bool m_isDone;

		public float progress { get { return m_progress; } }
		public bool isDone { get { return m_isDone; } }
	}

	/// <summary>Each call prints one line to Engine.log as it comes (from any thread).</summary>
	public static class Debug
	{
		private static readonly object s_lock = new object();

		private static void Write(string prefix, object message)
		{
			lock (s_lock)
			{
				Engine.log.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
				Engine.log.Flush();
			}
		}

		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
	}

	/// <summary>Kept in playerprefs.json under persistentDataPath, written on each change.</summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> s_values;
		private static string s_file;

		private static Dictionary<string, string> Values()
		{
			string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
			if (s_values == null || s_file != file)
			{
				s_file = file;
				s_values = File.Exists(file)
					? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
					: new Dictionary<string, string>();
			}
			return s_values;
		}

		public static bool HasKey(string key) { return Values().ContainsKey(key); }
		public static string GetString(string key)
		{
			string v;
			return Values().TryGetValue(key, out v) ? v : "";
		}
		public static void SetString(string key, string value)
		{
			Values()[key] = value;
			Save();
		}
		public static void Save()
		{
			string json = JsonSerializer.Serialize(Values());
			File.WriteAllText(s_file, json);
		}
	}

	/// <summary>A text file of the Resources folder.</summary>
	public class TextAsset : Object
	{
		internal string m_text;

		public string text { get { return m_text; } }
	}

	/// <summary>
	/// Assets the host registered (Engine.RegisterResource) and the files of the Resources folder beside the program
	/// (a .txt file is a TextAsset).
	/// </summary>
	public static class Resources
	{
		internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			Object asset;
			if (Engine.s_resources.TryGetValue(path, out asset)) return asset;
			string file = Path.Combine(Folder, path + ".txt");
			return File.Exists(file) ? new TextAsset { m_text = File.ReadAllText(file), m_name = Path.GetFileName(path) } : null;
		}

		/// <summary>Every asset directly in the folder at path (registered ones first, then files by name).</summary>
		public static Object[] LoadAll(string path)
		{
			List<Object> list = new List<Object>();
			string prefix = path.Length == 0 ? "" : path.TrimEnd('/') + "/";
			foreach (KeyValuePair<string, Object> e in Engine.s_resources)
			{
				if (e.Key.StartsWith(prefix) && e.Key.IndexOf('/', prefix.Length) < 0) list.Add(e.Value);
			}
			string dir = Path.Combine(Folder, path);
			if (Directory.Exists(dir))
			{
				string[] files = Directory.GetFiles(dir, "*.txt");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					list.Add(Load(prefix + Path.GetFileNameWithoutExtension(file)));
				}
			}
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_progress = 1f, m_isDone = true }; }
	}

	public sealed class WWW
	{
		/// <summary>URL encoding, a space as '+'.</summary>
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}
}
