using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// "GameScene" built in code, as the game's lookups need it: the tagged objects CommonSpace, MenuController and the
/// screens find, the screen containers (active at load; MenuController switches them), the cameras, the music and
/// sound sources, the "UI Root" DF trees (GameSceneUI), the map (GameSceneMap), the board (GameSceneBoard) and the
/// editor (GameSceneEditor). Scripts wake and start in the order they are made: the game screen's DF tree comes before
/// MenuController, so its Start has hooked the handlers when MenuController.Start hides that screen (DFPanelLoose sets
/// itself up on that first change); MenuController comes before the map and the other screens, whose Start reads what
/// MenuController.Start set up (DFMapEvents: the rubies; MapController.OnShowMap waits for its own Start), and before
/// GameController, whose Awake reads MenuController's screens.
/// Art the code only shows is blank: an object with a renderer and a material without texture.
/// Also the boot scene "Preloader" with its load texture.
/// </summary>
public static partial class Scenes
{
	/// <summary>Layer of the game effects (Helper.LAYER_GAME_EFFECT): only the game effect camera sees it.</summary>
	private const int LAYER_GAME_EFFECT = 16;

	static partial void RegisterGameScene()
	{
		Engine.RegisterScene("Preloader", () => Boot().AddComponent<Preloader>().loadTexture = new Texture2D(9, 16) { name = "load" });
		Engine.RegisterScene("GameScene", BuildGameScene);
	}

	private static void BuildGameScene()
	{
		Camera main = Obj("Main Camera", null, "MainCamera").AddComponent<Camera>();
		main.transform.position = new Vector3(0f, 0f, -45f);
		main.orthographicSize = 10f;
		main.cullingMask = ~(1 << LAYER_GAME_EFFECT);
		Camera effects = Obj("GameEffectCamera", null, "GameEffectCamera").AddComponent<Camera>();
		effects.transform.position = main.transform.position;
		effects.depth = 1f;
		effects.cullingMask = 1 << LAYER_GAME_EFFECT;

		Obj("MainLight", null, "MainLight").AddComponent<MainLight>().transform.rotation = Quaternion.Euler(30f, -40f, 0f);

		GameObject music = Obj("AudioMusic", null, "AudioMusic");
		music.AddComponent<MusicManager>();
		foreach (string track in new string[] { "MusicGame", "MusicIntro", "MusicWin", "MusicLoose" })
		{
			Obj(track, music.transform, null).AddComponent<AudioSource>();
		}
		AudioSound sound = Obj("AudioSound", null, "AudioSound").AddComponent<AudioSound>();
		foreach (FieldInfo f in typeof(AudioSound).GetFields())
		{
			if (f.FieldType == typeof(AudioSource))
			{
				f.SetValue(sound, Obj(f.Name, sound.transform, null).AddComponent<AudioSource>());
			}
		}

		Obj("MainMenuContainer", null, "MainMenuContainer");
		Obj("LevelMenuContainer", null, "LevelMenuContainer");
		BuildAvatars();
		Transform ui = BuildUIRoot();
		BuildGameUI(ui);

		GameObject menu = Obj("MenuController", null, "MenuController");
		menu.AddComponent<MenuController>();
		menu.AddComponent<InAppOpenIAB>();
		menu.AddComponent<GameLog>();

		BuildMap(Obj("MapContainer", null, "MapContainer"));
		BuildUI(ui);
		Obj("RegularGifts", null, "RegularGifts").AddComponent<RegularGifts>();
		Obj("LivesSystem", null, "LivesSystem").AddComponent<LivesSystem>();
		BuildGame(Obj("GameContainer", null, "GameContainer"));
		Obj("ShopContainer", null, "ShopContainer");
		BuildEditor(Obj("EditorContainer", null, "EditorContainer"));
		Obj("FriendsUpdater", null, null).AddComponent<FriendsUpdater>();
		Obj("TrackerAdX", null, null).AddComponent<TrackerAdX>();
	}

	/// <summary>An active object under parent (a root when null), at the parent's origin, tagged if a tag is given.</summary>
	private static GameObject Obj(string name, Transform parent, string tag)
	{
		GameObject go = new GameObject(name);
		if (tag != null)
		{
			go.tag = tag;
		}
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	/// <summary>A material without texture.</summary>
	private static Material Mat(string name)
	{
		return new Material(Shader.Find("Diffuse")) { name = name };
	}

	/// <summary>Blank art: an object with a renderer and a material without texture.</summary>
	private static GameObject Art(string name, Transform parent)
	{
		GameObject go = Obj(name, parent, null);
		go.AddComponent<MeshRenderer>().sharedMaterial = Mat(name);
		return go;
	}

	/// <summary>A prefab (never woken, only copied by Instantiate) of blank art, with named blank children.</summary>
	private static GameObject Prefab(string name, params string[] children)
	{
		return Engine.CreatePrefab(name, go =>
		{
			go.AddComponent<MeshRenderer>().sharedMaterial = Mat(name);
			foreach (string child in children)
			{
				Art(child, go.transform);
			}
		});
	}

	/// <summary>A prefab whose root carries a component of type T (blank art too); returns the component.</summary>
	private static T Prefab<T>(string name) where T : Component
	{
		return Prefab(name).AddComponent<T>();
	}

	/// <summary>
	/// Sets the named public fields of a component to blank prefabs named after them: a GameObject, a ParticleSystem or
	/// GUIText on a prefab, or a Material.
	/// </summary>
	private static void Blanks(Component component, params string[] fields)
	{
		foreach (string name in fields)
		{
			FieldInfo f = component.GetType().GetField(name);
			Type t = f.FieldType;
			f.SetValue(component, t == typeof(Material) ? Mat(name) : t == typeof(GameObject) ? Prefab(name) : (object)Prefab(name).AddComponent(t));
		}
	}
}
