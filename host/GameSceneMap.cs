using UnityEngine;

/// <summary>
/// The map of GameScene: under MapContainer the object with MapController, MapGUI and MapDecorator (MapController puts
/// the "Prefabs/map_forest" copy beside it) and the dust; the map_forest resource (the drum "MapGround" with the old
/// road and the map creatures) and the prefabs MapController places. The road is laid flat (z along it, x across, y up)
/// for MapDeformer to bend round the drum, radius 34.5, a z of d going to the angle d / 34.5 about the drum's x axis.
/// The geometry is the one MapController's turning and lap counting work with:
/// - the map faces the camera turned half round (map_forest's root Euler(0, 180, 0)): the drum's +x is the screen's
///   left (as MapWizardInteractive's Left() takes it), and the world-axis turns of the drum (dragging, the intro and
///   LeanTween.rotateAround) move the angle MapController measures the way it expects;
/// - the drum's start rotation shows the road at FRONT_Z in front, at drum centre + (0, 13.4, -31.8), where
///   MapController brings the current point (the view direction (0, 31.8, 13.4) of the road, turned to the camera);
/// - that spot at the start rotation is where a lap ends and the next begins (the lap and half counts are measured
///   from it): the POINTS checkpoints run from it backwards along z, point_1 half a step before it and the last point
///   half a step after it, so playing on turns the drum the way AnimateToCurrent turns it.
/// The drum centre sits below the main camera's axis so the front point comes up near the middle of the screen.
/// </summary>
public static partial class Scenes
{
	private const int POINTS = 8;
	private const float ROAD_LENGTH = 2f * Mathf.PI * MapDeformer.RADIUS;
	/// <summary>The angle of the view direction (0, 31.8, 13.4) from the drum's +y, in degrees, and its road length.</summary>
	private const float FRONT = 22.85f;
	private const float FRONT_Z = FRONT * Mathf.Deg2Rad * MapDeformer.RADIUS;
	private static readonly Vector3 DRUM_CENTRE = new Vector3(0f, -12f, 0f);

	private static void BuildMap(GameObject container)
	{
		Obj("fx_map_dust", container.transform, null).AddComponent<ParticleSystem>();
		GameObject map = Obj("Map", container.transform, null);
		MapController controller = map.AddComponent<MapController>();
		map.AddComponent<MapGUI>().mapGuiSkin = new GUISkin { name = "map" };
		MapDecorator decorator = map.AddComponent<MapDecorator>();
		decorator.treePrefabs = new GameObject[] { Prefab("trees") };
		decorator.buildingPrefabs = new GameObject[] { Prefab("buildings") };

		controller.roadPrefab = Engine.CreatePrefab("road", go => Road(go.transform));
		controller.checkPointPrefab = Prefab("checkpoint");
		controller.checkPointColliderPrefab = Engine.CreatePrefab("checkpoint_collider", go => go.AddComponent<SphereCollider>().radius = 1f);
		controller.levelNumPrefab = Prefab("level_num");
		controller.levelNumPrefab.AddComponent<TextMesh>();
		controller.levelNamePrefab = Prefab("level_name");
		controller.levelNamePrefab.AddComponent<TextMesh>();
		controller.levelStarsPrefab = Prefab("level_stars", "Star1", "Star2", "Star3", "Star4");
		controller.levelStarsPrefab.AddComponent<LevelStars>();
		controller.mapWizardPrefab = Engine.CreatePrefab("map_wizard", go =>
		{
			go.AddComponent<WizardAnimation>();
			GameObject wizard = Art("wizard", go.transform);
			wizard.AddComponent<Animator>();
			wizard.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
			wizard.AddComponent<MapWizardInteractive>();
		});
		controller.mapCurrentEffectPrefab = Prefab("current_effect");
		controller.mapProgressEffectPrefab = Engine.CreatePrefab("progress_effect", go =>
		{
			foreach (string name in new string[] { "fx_lvl_advance_trail", "fx_lvl_advance_explode", "fx_lvl_advance_blast" })
			{
				Obj(name, go.transform, null).AddComponent<ParticleSystem>();
			}
		});
		Blanks(controller, "currentMaterial", "unlockedMaterial", "lockedMaterial", "unlockedRoadMaterial", "lockedRoadMaterial");

		Engine.RegisterResource("Prefabs/map_forest", Engine.CreatePrefab("map_forest", go =>
		{
			go.transform.position = DRUM_CENTRE;
			go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			GameObject ground = Obj("MapGround", go.transform, "MapGround");
			ground.transform.localRotation = Quaternion.Euler(90f - 2f * FRONT, 0f, 0f);
			Road(Obj("road", ground.transform, null).transform);
			GameObject jellyfish = Creature("jellyfish", ground.transform, 0.5f, 3f);
			jellyfish.AddComponent<Animator>();
			jellyfish.AddComponent<MapJellyfishInteractive>();
			GameObject monster = Creature("monster1", ground.transform, 2.5f, -3f);
			monster.AddComponent<Animation>();
			monster.AddComponent<MapMonster1Interactive>().inventoryHammerPrefab = Engine.CreatePrefab("hammer", hammer => Art("hammer_view", hammer.transform).AddComponent<Animator>());
			Creature("warrior", ground.transform, 4.5f, 3f).AddComponent<MapWarriorInteractive>();
		}));
	}

	/// <summary>The checkpoints point_1..POINTS and the road legs between them, flat along -z.</summary>
	private static void Road(Transform road)
	{
		float step = ROAD_LENGTH / POINTS;
		for (int k = 1; k <= POINTS; k++)
		{
			float z = FRONT_Z - (k - 0.5f) * step;
			Art("point_" + k, road).transform.localPosition = new Vector3(0f, 0f, z);
			Art("leg_" + k, road).transform.localPosition = new Vector3(0f, 0f, z - step * 0.5f);
		}
	}

	/// <summary>A map creature beside the road (atPoint counts the checkpoints from point_1 = 0); tappable.</summary>
	private static GameObject Creature(string name, Transform ground, float atPoint, float x)
	{
		GameObject go = Art(name, ground);
		go.transform.localPosition = new Vector3(x, 0f, FRONT_Z - (atPoint + 0.5f) * ROAD_LENGTH / POINTS);
		go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1.5f);
		return go;
	}
}
