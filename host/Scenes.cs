using UnityEngine;

/// <summary>
/// The scenes the game loads by name, built in code and registered with the engine stand-in. The boot scenes are here;
/// "GameScene" comes from the GameScene files (RegisterGameScene).
/// </summary>
public static partial class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene("Splash", () => Boot().AddComponent<Splash>());
		RegisterGameScene();
	}

	/// <summary>Registers "GameScene" and its prefabs; written with GameScene.</summary>
	static partial void RegisterGameScene();

	/// <summary>A boot scene: the main camera and the object that carries the boot script.</summary>
	private static GameObject Boot()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		return new GameObject("Boot");
	}
}
