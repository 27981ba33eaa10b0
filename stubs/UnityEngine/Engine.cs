// Stand-in for the Unity engine (UnityEngine), not the engine itself: the player loop, scenes, prefabs and the host's controls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// What the engine does around the game's scripts, driven by a host (not an engine type).
	/// The host registers scenes (named builders) and resources, loads a scene, sets the input and runs frames.
	/// A frame: time += 1/30 s; mouse messages; Start; Update; Invoke and coroutines; LateUpdate; OnGUI;
	/// WaitForEndOfFrame coroutines; destruction; a pending scene load; then the continuations of tasks the frame's code
	/// attached (MainThread).
	/// Objects built inside a scene builder wake (Awake, OnEnable) when the builder returns; objects built inside
	/// CreatePrefab are assets: never found, updated or woken, only copied by Instantiate.
	/// </summary>
	public static class Engine
	{
		public const float FrameTime = 1f / 30f;
		/// <summary>Frames an asynchronous scene load takes.</summary>
		public const int AsyncLoadFrames = 45;

		internal static int s_assetMode;
		internal static int s_building;
		private static readonly List<GameObject> s_objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_scripts = new List<MonoBehaviour>();
		/// <summary>The live cameras and colliders, in creation order.</summary>
		internal static readonly List<Camera> s_cameras = new List<Camera>();
		internal static readonly List<Collider> s_colliders = new List<Collider>();
		private static readonly List<KeyValuePair<Object, float>> s_toDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
		private static AsyncOperation s_asyncLoad;
		private static string s_asyncName;
		private static int s_asyncFrames;

		/// <summary>The scene loaded last.</summary>
		public static string loadedScene { get; private set; }

		/// <summary>Where Debug writes (each line as it comes). Defaults to the console.</summary>
		public static TextWriter log = Console.Out;

		/// <summary>Set by Application.Quit.</summary>
		public static bool quitRequested { get; internal set; }

		/// <summary>Registers a scene under a name: its builder creates the scene's objects in code.</summary>
		public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }

		/// <summary>Registers an asset (a prefab, a texture ...) for Resources.Load under its path (without extension).</summary>
		public static void RegisterResource(string path, Object asset) { s_resources[path] = asset; }

		/// <summary>Builds a prefab: a GameObject of that name, filled in by build, kept out of the scene.</summary>
		public static GameObject CreatePrefab(string name, Action<GameObject> build)
		{
			s_assetMode++;
			try
			{
				GameObject go = new GameObject(name);
				if (build != null) build(go);
				return go;
			}
			finally { s_assetMode--; }
		}

		/// <summary>Loads a registered scene now (as at boot): destroys what is not kept, builds, wakes.</summary>
		public static void LoadScene(string name)
		{
			Action build;
			if (!s_scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject go in s_objects.ToArray())
			{
				if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad) DestroyNow(go);
			}
			Compact();
			loadedScene = name;
			Build(build);
		}

		/// <summary>Runs code that creates objects, then wakes the active ones it made (Awake and OnEnable).</summary>
		public static void Build(Action build)
		{
			int first = s_scripts.Count;
			s_building++;
			try { build(); }
			finally { s_building--; }
			if (s_building > 0) return;
			foreach (MonoBehaviour mb in s_scripts.GetRange(first, s_scripts.Count - first)) Wake(mb);
		}

		/// <summary>Destroys every object and forgets scenes, resources, time and input (for tests).</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_objects.ToArray())
			{
				if (!go.m_destroyed && go.m_transform.m_parent == null) DestroyNow(go);
			}
			Compact();
			s_toDestroy.Clear();
			s_scenes.Clear();
			s_resources.Clear();
			s_asyncLoad = null;
			loadedScene = null;
			quitRequested = false;
			Coroutines.Clear();
			Invokes.Clear();
			Time.Reset();
			Input.Reset();
			MouseEvents.Reset();
			GUI.ResetRecording();
			Random.seed = 0;
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count && !quitRequested; i++) MainThread.Run(Frame);
		}

		/// <summary>One frame of the player loop.</summary>
		public static void Frame()
		{
			Time.Advance(FrameTime);
			Input.BeginFrame();
			MouseEvents.Process();
			MonoBehaviour[] scripts = s_scripts.ToArray();
			foreach (MonoBehaviour mb in scripts)
			{
				if (IsRunning(mb) && !mb.m_started)
				{
					mb.m_started = true;
					Call(mb, "Start", null, true);
				}
			}
			foreach (MonoBehaviour mb in scripts)
			{
				if (IsRunning(mb) && mb.m_started) Call(mb, "Update", null, false);
			}
			Invokes.Run();
			Coroutines.Run(false);
			foreach (MonoBehaviour mb in scripts)
			{
				if (IsRunning(mb) && mb.m_started) Call(mb, "LateUpdate", null, false);
			}
			GUI.BeginPass();
			foreach (MonoBehaviour mb in s_scripts.ToArray())
			{
				if (IsRunning(mb) && mb.m_started) Call(mb, "OnGUI", null, false);
			}
			GUI.EndPass();
			Coroutines.Run(true);
			DestroyDue();
			Compact();
			AsyncLoadStep();
			Input.EndFrame();
		}

		// ---- input and IMGUI, for the coming frames ----

		/// <summary>The mouse in screen pixels (origin bottom-left) and whether the left button is held.</summary>
		public static void SetMouse(Vector3 position, bool leftButton)
		{
			Input.s_mousePositionNext = position;
			Input.SetMouseButton(0, leftButton);
		}
		public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }

		/// <summary>What the last OnGUI pass drew, one line an item ("button \"Play\"", "textfield 0 \"abc\"" ...).</summary>
		public static IList<string> guiItems { get { return GUI.LastPass.AsReadOnly(); } }
		/// <summary>In the next OnGUI pass the button, toggle or grid entry with this text acts as clicked.</summary>
		public static void PressGui(string text) { GUI.Press(text); }
		/// <summary>Whether the last PressGui found its item.</summary>
		public static bool guiPressHit { get { return GUI.PressHit; } }
		/// <summary>In the next OnGUI pass text field number index (in drawing order, from 0) returns text.</summary>
		public static void SetGuiText(int index, string text) { GUI.SetField(index, text); }

		/// <summary>Sends OnApplicationPause(paused) to every active script.</summary>
		public static void Pause(bool paused) { MainThread.Run(() => SendToAll("OnApplicationPause", paused)); }

		internal static void SendToAll(string methodName, object arg)
		{
			foreach (MonoBehaviour mb in s_scripts.ToArray())
			{
				if (!mb.m_destroyed && mb.m_gameObject.activeInHierarchy) Call(mb, methodName, arg, false);
			}
		}

		private static bool IsRunning(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.m_awoken && mb.m_enabled && mb.m_gameObject.activeInHierarchy;
		}

		// ---- scenes ----

		internal static AsyncOperation RequestLoadAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			if (!s_scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return op;
			}
			s_asyncLoad = op;
			s_asyncName = name;
			s_asyncFrames = 0;
			return op;
		}

		private static void AsyncLoadStep()
		{
			if (s_asyncLoad == null) return;
			s_asyncFrames++;
			if (s_asyncFrames < AsyncLoadFrames)
			{
				s_asyncLoad.m_progress = 0.9f * s_asyncFrames / AsyncLoadFrames;
				return;
			}
			AsyncOperation op = s_asyncLoad;
			s_asyncLoad = null;
			LoadScene(s_asyncName);
			op.m_progress = 1f;
			op.m_isDone = true;
		}

		// ---- objects ----

		internal static void AddObject(GameObject go)
		{
			if (!go.m_isAsset) s_objects.Add(go);
		}

		/// <summary>The live objects in creation order (a copy, so callers may create or destroy).</summary>
		internal static GameObject[] LiveObjects()
		{
			List<GameObject> list = new List<GameObject>(s_objects.Count);
			foreach (GameObject go in s_objects)
			{
				if (!go.m_destroyed) list.Add(go);
			}
			return list.ToArray();
		}

		internal static void ComponentAdded(Component c)
		{
			if (c.m_gameObject.m_isAsset) return;
			if (c is Camera) s_cameras.Add((Camera)c);
			if (c is Collider) s_colliders.Add((Collider)c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			s_scripts.Add(mb);
			if (s_building == 0) Wake(mb);
		}

		/// <summary>Awake once the object is active, then OnEnable if the script is on.</summary>
		private static void Wake(MonoBehaviour mb)
		{
			if (mb.m_destroyed || mb.m_awoken || !mb.m_gameObject.activeInHierarchy) return;
			mb.m_awoken = true;
			Call(mb, "Awake", null, false);
			if (mb.m_enabled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) Call(mb, "OnEnable", null, false);
		}

		internal static void ActivityChanged(GameObject go, bool active)
		{
			if (go.m_isAsset) return;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_destroyed) continue;
				if (active)
				{
					if (!mb.m_awoken) { if (s_building == 0) Wake(mb); }
					else if (mb.m_enabled) Call(mb, "OnEnable", null, false);
				}
				else
				{
					Coroutines.Stop(mb, null, null);
					if (mb.m_awoken && mb.m_enabled) Call(mb, "OnDisable", null, false);
				}
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				if (child.m_gameObject.m_activeSelf) ActivityChanged(child.m_gameObject, active);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.m_awoken || mb.m_destroyed || !mb.m_gameObject.activeInHierarchy) return;
			Call(mb, mb.m_enabled ? "OnEnable" : "OnDisable", null, false);
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (!ReferenceEquals(obj, null)) s_toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		private static void DestroyDue()
		{
			for (int round = 0; round < 100; round++)
			{
				List<Object> due = new List<Object>();
				for (int i = s_toDestroy.Count - 1; i >= 0; i--)
				{
					if (s_toDestroy[i].Value <= Time.time + 1e-4f)
					{
						due.Add(s_toDestroy[i].Key);
						s_toDestroy.RemoveAt(i);
					}
				}
				if (due.Count == 0) return;
				due.Reverse();
				foreach (Object obj in due) DestroyNow(obj);
			}
		}

		/// <summary>OnDisable and OnDestroy on the scripts, then the object and its children are gone.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				bool active = go.activeInHierarchy;
				foreach (Transform child in go.m_transform.m_children.ToArray()) DestroyNow(child.m_gameObject);
				// scripts first: their OnDestroy still sees the object's other components, as in Unity
				foreach (Component c in go.m_components.ToArray()) if (c is MonoBehaviour) DestroyComponent(c, active);
				foreach (Component c in go.m_components.ToArray()) DestroyComponent(c, active);
				go.m_destroyed = true;
				if (go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform);
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted.");
				return;
			}
			if (comp != null)
			{
				DestroyComponent(comp, comp.m_gameObject.activeInHierarchy);
				comp.m_gameObject.m_components.Remove(comp);
				return;
			}
			obj.m_destroyed = true;
		}

		private static void DestroyComponent(Component c, bool active)
		{
			if (c.m_destroyed) return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.m_awoken)
			{
				if (active && mb.m_enabled) Call(mb, "OnDisable", null, false);
				Call(mb, "OnDestroy", null, false);
			}
			if (mb != null)
			{
				Coroutines.Stop(mb, null, null);
				Invokes.Cancel(mb, null);
			}
			c.m_destroyed = true;
		}

		private static void Compact()
		{
			s_objects.RemoveAll(go => go.m_destroyed);
			s_scripts.RemoveAll(mb => mb.m_destroyed);
			s_cameras.RemoveAll(c => c.m_destroyed);
			s_colliders.RemoveAll(c => c.m_destroyed);
		}

		// ---- messages ----

		private static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();

		/// <summary>
		/// The methods of that name a type has with no parameter or one (its own first, then its bases'), private ones
		/// too; a parameterless one comes first.
		/// </summary>
		private static MethodInfo[] Methods(Type type, string name)
		{
			var key = (type, name);
			MethodInfo[] found;
			if (!s_methods.TryGetValue(key, out found))
			{
				List<MethodInfo> none = new List<MethodInfo>(), one = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition) continue;
						int count = m.GetParameters().Length;
						if (count == 0) none.Add(m);
						else if (count == 1) one.Add(m);
					}
				}
				none.AddRange(one);
				found = none.ToArray();
				s_methods[key] = found;
			}
			return found;
		}

		internal static bool HasMethod(MonoBehaviour mb, string name) { return Methods(mb.GetType(), name).Length > 0; }

		/// <summary>
		/// Calls a message on a script: the method with one parameter that takes arg, else the one with none. A message
		/// that returns IEnumerator runs as a coroutine when asCoroutine. Exceptions are logged, as the engine does.
		/// Returns what the method returned, or null (also when there is no such method).
		/// </summary>
		internal static object Call(MonoBehaviour mb, string name, object arg, bool asCoroutine)
		{
			MethodInfo[] methods = Methods(mb.GetType(), name);
			if (methods.Length == 0) return null;
			MethodInfo method = null;
			object[] args = null;
			if (arg != null)
			{
				foreach (MethodInfo m in methods)
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(arg)) { method = m; args = new object[] { arg }; break; }
				}
			}
			if (method == null)
			{
				if (methods[0].GetParameters().Length > 0) return null;
				method = methods[0];
			}
			object result = null;
			try
			{
				result = method.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
			if (asCoroutine && result is System.Collections.IEnumerator && mb.m_gameObject.activeInHierarchy)
			{
				Coroutines.Start(mb, (System.Collections.IEnumerator)result, null);
			}
			return result;
		}

		/// <summary>SendMessage: calls the method on every script of an active object. True if one had it.</summary>
		internal static bool Send(GameObject go, string name, object arg)
		{
			if (!go.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_destroyed || !HasMethod(mb, name)) continue;
				any = true;
				Call(mb, name, arg, true);
			}
			return any;
		}
	}
}
