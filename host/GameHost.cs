using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start of the game without the Unity player: registers the scenes, boots one and drives the engine stand-in
/// (UnityEngine.Engine) with the commands of DESIGN.md "The start". Program.cs feeds it standard input; tests use it
/// directly:
/// <code>
///   var host = new GameHost(writer);       // Debug.Log lines and command output go to writer
///   host.Boot(false);                      // registers the scenes (Scenes.Register) and loads "Preloader"
///   string text = host.Execute("frames 30");
///   host.Execute("show");                  // returns what it printed
/// </code>
/// Scenes and prefabs are registered with the engine stand-in: Engine.RegisterScene(name, builder),
/// Engine.CreatePrefab(name, build) and Engine.RegisterResource(path, asset) (what Resources.Load finds).
/// Input goes in through Engine.SetMouse / SetKey and Engine.PressGui / SetGuiText (IMGUI), frame by frame;
/// the commands below do that. Mouse coordinates are screen pixels from the bottom-left corner (Screen is 480x800).
/// The GameScene files add their scene and their commands (cell, dragcell, board) and state lines for show through
/// the partial methods below.
/// </summary>
public partial class GameHost
{
	/// <summary>Frames a drag takes between press and release.</summary>
	private const int DRAG_STEPS = 8;

	private TextWriter m_out;

	/// <summary>True once a boot ran in this process.</summary>
	private static bool s_isProcessStarted;

	public GameHost(TextWriter output)
	{
		m_out = output;
	}

	/// <summary>Starts fresh: registers the scenes and loads the boot scene (Splash instead of Preloader when asked).</summary>
	public void Boot(bool splash)
	{
		Engine.log = m_out;
		Engine.Reset();
		NewProcess();
		Scenes.Register();
		Engine.LoadScene(splash ? "Splash" : "Preloader");
	}

	/// <summary>
	/// A boot in Unity is a new process: the game's singletons (and the handlers their events hold) start anew. A script
	/// singleton is set again by its Awake; the others are made again, CommonSpace last since its members read them.
	/// </summary>
	private static void NewProcess()
	{
		List<FieldInfo> singletons = new List<FieldInfo>();
		foreach (Type type in typeof(GameController).Assembly.GetTypes())
		{
			FieldInfo field = type.GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static)
				?? type.GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static);
			if (field != null && field.FieldType == type && !field.IsInitOnly)
			{
				singletons.Add(field);
			}
		}
		singletons.Sort((a, b) => (a.DeclaringType == typeof(CommonSpace)).CompareTo(b.DeclaringType == typeof(CommonSpace)));
		// The program's first boot is the process start: it keeps what the static initializers just made (a second
		// CommonSpace would sign in twice). Tests, which may touch the singletons before, always make them anew.
		bool isProcessStart = !s_isProcessStarted && Assembly.GetEntryAssembly() == typeof(GameHost).Assembly;
		foreach (FieldInfo field in singletons)
		{
			bool isScript = typeof(Component).IsAssignableFrom(field.DeclaringType);
			if (isScript || !isProcessStart || field.GetValue(null) == null)
			{
				field.SetValue(null, isScript ? null : Activator.CreateInstance(field.DeclaringType, true));
			}
		}
		s_isProcessStarted = true;
		Settings.isFullVersion = false;
	}

	/// <summary>Runs one command line; what it prints (with the Debug.Log lines it causes) goes to the output and is returned.</summary>
	public string Execute(string line)
	{
		StringWriter captured = new StringWriter();
		TextWriter tee = new Tee(m_out, captured);
		Engine.log = tee;
		try
		{
			Run(line.Trim(), tee);
		}
		catch (Exception e)
		{
			tee.WriteLine("error: " + e.Message);
		}
		finally
		{
			Engine.log = m_out;
		}
		return captured.ToString();
	}

	/// <summary>True once "quit" ran or the game called Application.Quit.</summary>
	public bool isQuit { get { return Engine.quitRequested; } }

	private void Run(string line, TextWriter w)
	{
		if (line.Length == 0 || line.StartsWith("#")) return;
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		string rest = words.Length > 1 ? line.Substring(line.IndexOf(words[1], words[0].Length, StringComparison.Ordinal)) : "";
		switch (words[0])
		{
			case "frames":
				Engine.RunFrames(Int(words[1]));
				break;
			case "wait":
				Engine.RunFrames((int)Math.Ceiling(Float(words[1]) / Engine.FrameTime - 1e-3));
				break;
			case "tap":
				Tap(new Vector3(Float(words[1]), Float(words[2])));
				break;
			case "drag":
				Drag(new Vector3(Float(words[1]), Float(words[2])), new Vector3(Float(words[3]), Float(words[4])));
				break;
			case "key":
				Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
				break;
			case "gui":
				Engine.PressGui(rest);
				Engine.RunFrames(1);
				if (!Engine.guiPressHit) w.WriteLine("no IMGUI button, toggle or grid entry \"" + rest + "\"");
				break;
			case "guitext":
				Engine.SetGuiText(Int(words[1]), words.Length > 2 ? rest.Substring(rest.IndexOf(words[2], words[1].Length, StringComparison.Ordinal)) : "");
				Engine.RunFrames(1);
				break;
			case "click":
				DFHost.Click(rest);
				Engine.RunFrames(1);
				break;
			case "type":
				DFHost.Type(words[1], words.Length > 2 ? rest.Substring(rest.IndexOf(words[2], words[1].Length, StringComparison.Ordinal)) : "");
				Engine.RunFrames(1);
				break;
			case "check":
				DFHost.Check(words[1], words[2] == "on");
				Engine.RunFrames(1);
				break;
			case "pause":
				Engine.Pause(true);
				break;
			case "resume":
				Engine.Pause(false);
				Engine.RunFrames(1);
				break;
			case "show":
				Show(w);
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				bool handled = false;
				RunGameCommand(words, w, ref handled);
				if (!handled) w.WriteLine("unknown command: " + line);
				break;
		}
	}

	/// <summary>Commands of the game scene (cell, dragcell, board), written with GameScene.</summary>
	partial void RunGameCommand(string[] words, TextWriter w, ref bool handled);

	/// <summary>Game state lines for show, written with GameScene.</summary>
	partial void DescribeGame(TextWriter w);

	/// <summary>Press (one frame) and release (the next) at a screen point.</summary>
	public void Tap(Vector3 point)
	{
		Engine.SetMouse(point, true);
		Engine.RunFrames(1);
		Engine.SetMouse(point, false);
		Engine.RunFrames(1);
	}

	/// <summary>Press at from, move to to over DRAG_STEPS frames (or more when asked) with the button held, release there.</summary>
	public void Drag(Vector3 from, Vector3 to, int steps = DRAG_STEPS)
	{
		Engine.SetMouse(from, true);
		Engine.RunFrames(1);
		for (int i = 1; i <= steps; i++)
		{
			Engine.SetMouse(Vector3.Lerp(from, to, (float)i / steps), true);
			Engine.RunFrames(1);
		}
		Engine.SetMouse(to, false);
		Engine.RunFrames(1);
	}

	/// <summary>Key down for one frame, up the next.</summary>
	public void Key(KeyCode key)
	{
		Engine.SetKey(key, true);
		Engine.RunFrames(1);
		Engine.SetKey(key, false);
		Engine.RunFrames(1);
	}

	/// <summary>The scene, the frame, the game state, the visible DF controls and the IMGUI items of the last pass.</summary>
	public void Show(TextWriter w)
	{
		w.WriteLine("scene: " + Engine.loadedScene + "  frame: " + Time.frameCount + "  time: " + Time.time.ToString("F2", CultureInfo.InvariantCulture));
		DescribeGame(w);
		DFHost.Describe(w);
		if (Engine.guiItems.Count > 0)
		{
			w.WriteLine("imgui:");
			foreach (string item in Engine.guiItems) w.WriteLine("  " + item);
		}
	}

	private static int Int(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }
	private static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>Writes to two writers.</summary>
	private sealed class Tee : TextWriter
	{
		private readonly TextWriter m_a, m_b;

		public Tee(TextWriter a, TextWriter b) { m_a = a; m_b = b; }
		public override System.Text.Encoding Encoding { get { return m_a.Encoding; } }
		public override void Write(char value) { m_a.Write(value); m_b.Write(value); }
		public override void Write(string value) { m_a.Write(value); m_b.Write(value); }
		public override void WriteLine(string value) { m_a.WriteLine(value); m_b.WriteLine(value); }
		public override void Flush() { m_a.Flush(); m_b.Flush(); }
	}
}
