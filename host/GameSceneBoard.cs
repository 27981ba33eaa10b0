/*
 * Builds the game screen's part of GameScene under the container it is given. BuildAvatars fills
 * the static s_avatars map, and BuildGame later hands those prefabs to GameController through
 * SetAvatars, so BuildAvatars must run first; BuildGameScene calls it before BuildUIRoot and
 * BuildGame. BuildGame makes the background pieces and the tagged board, then adds its components
 * in a fixed order: CellObjectSystem before BoardCells, which keeps a reference to it, then
 * BoardBalls with one piece prefab per ArtefactType, then BoardEffects. Piece and CellPrefab make
 * the view prefabs, and Blanks fills their effect fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game screen's objects of GameScene, under GameContainer: GameController with its avatar and effect prefabs, the
/// background parts PlaceBackground lays out, and the board (tag "Board": BoardCells, BoardBalls, BoardEffects and the
/// CellObjectSystem, with the children fx_fireworks, fx_magic and FireSoundEffect) with the prefabs of cells, walls,
/// paths, balls and pieces. Balls carry no collider: cell taps are rays that must reach the cells.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The child of a piece's view object that takes the piece's colour (ArtefactView.SetColor), by type; the other
	/// types colour the view object itself.
	/// </summary>
	private static readonly Dictionary<ArtefactType, string[]> s_pieceParts = new Dictionary<ArtefactType, string[]>
	{
		{ ArtefactType.ColorMonster1, new string[] { "monster_colored_body" } },
		{ ArtefactType.Lock, new string[] { "cubeman" } },
		{ ArtefactType.Brush, new string[] { "Paint" } },
		{ ArtefactType.Mutable, new string[] { "ball_outer", "ball_inner" } },
		{ ArtefactType.TweenBall, new string[] { "BallTest1", "BallTest2" } },
		{ ArtefactType.ColorDigger, new string[] { "digger_col_body" } },
		{ ArtefactType.ColorPiranha, new string[] { "digger_col_body" } },
		{ ArtefactType.ColorFrog, new string[] { "Jellyfish_Colored" } },
		{ ArtefactType.ColorLizard, new string[] { "Rolling-Body" } },
		{ ArtefactType.ColorXWizard, new string[] { "bomber_dress_mesh", "bomber_magic_ball" } },
		{ ArtefactType.Python, new string[] { "tail" } },
		{ ArtefactType.ColorPython, new string[] { "tail" } },
	};

	/// <summary>
	/// The 3D avatars of the targets and the tutorial's wizard, by the names of the fields that hold them (GameController's,
	/// DFPanelTargets' and DFPanelTutorText's).
	/// </summary>
	private static Dictionary<string, GameObject> s_avatars;

	private static void BuildAvatars()
	{
		// A new map on each build, so a rebuilt scene hands out only the prefabs made for it.
		s_avatars = new Dictionary<string, GameObject>();
		foreach (string name in new string[] { "avatarMonsterPrefab", "avatarJellyfishBwPrefab", "avatarJellyfishColoredPrefab", "avatarMonster1BwPrefab",
			"avatarMonster1ColoredPrefab", "avatarLizardBwPrefab", "avatarLizardColoredPrefab", "avatarStonePrefab", "avatarDwellerPrefab", "avatarFigurePrefab", "avatarWizardPrefab" })
		{
			s_avatars[name] = Prefab(name);
		}
		// These avatars need more than blank art: each digger gets an Animator, the plate gets a
		// Coin and named children, and the dweller soul gets a minus_one child. Their names are
		// not in the loop above, so nothing is overwritten.
		s_avatars["avatarDiggerBwPrefab"] = Prefab("avatarDiggerBwPrefab");
		s_avatars["avatarDiggerBwPrefab"].AddComponent<Animator>();
		s_avatars["avatarDiggerColoredPrefab"] = Prefab("avatarDiggerColoredPrefab");
		s_avatars["avatarDiggerColoredPrefab"].AddComponent<Animator>();
		s_avatars["avatarPlatePrefab"] = Prefab("avatarPlatePrefab", "coin", "AvatarSwordTile", "AvatarSwordTileFull");
		s_avatars["avatarPlatePrefab"].AddComponent<Coin>();
		s_avatars["avatarDwellerSoulPrefab"] = Prefab("avatarDwellerSoulPrefab", "minus_one");
	}

	/// <summary>Gives a component's avatar fields their prefabs.</summary>
	private static void SetAvatars(Component component)
	{
		// GetFields() with no flags returns public fields only. A field is set only when it is a
		// GameObject and its name is a key; for example, a public GameObject field named
		// avatarStonePrefab gets the prefab of that name. Every other field is left as it was.
		foreach (FieldInfo f in component.GetType().GetFields())
		{
			if (f.FieldType == typeof(GameObject) && s_avatars.ContainsKey(f.Name))
			{
				f.SetValue(component, s_avatars[f.Name]);
			}
		}
	}

	private static void BuildGame(GameObject container)
	{
		GameController game = Obj("GameController", container.transform, "GameController").AddComponent<GameController>();
		SetAvatars(game);
		Blanks(game, "flyingTextPrefab", "fireworkPrefab", "shieldEffectPrefab");
		// A single ball avatar. Its dweller child carries AvatarCollect, an Animator and a
		// RandomAnimation whose two name arrays are set empty rather than left unset.
		game.avatarBallPrefabs = new GameObject[] { Engine.CreatePrefab("avatar_ball", go =>
		{
			GameObject dweller = Art("dweller", go.transform);
			dweller.AddComponent<AvatarCollect>();
			dweller.AddComponent<Animator>();
			RandomAnimation animation = dweller.AddComponent<RandomAnimation>();
			animation.stateNames = new string[0];
			animation.animationName = new string[0];
			Art("v_flag", go.transform);
		}) };

		// Tagged so they can be found by tag.
		Art("GameBgTop", container.transform).tag = "GameBgTop";
		Art("GameBgCenter", container.transform).tag = "GameBgCenter";
		Art("GameBgBottom", container.transform).tag = "GameBgBottom";

		GameObject board = Obj("Board", container.transform, "Board");
		// Obj makes active objects, so these two are switched off right after they are made;
		// FireSoundEffect stays active.
		Obj("fx_fireworks", board.transform, null).AddComponent<ParticleSystem>().gameObject.SetActive(false);
		Obj("fx_magic", board.transform, null).AddComponent<AudioSource>().gameObject.SetActive(false);
		Obj("FireSoundEffect", board.transform, null).AddComponent<AudioSource>();
		// Added before BoardCells so that it can be assigned to cells.cellObjectSystem below. Each
		// of its theme arrays holds one blank prefab.
		CellObjectSystem art = board.AddComponent<CellObjectSystem>();
		art.visualTheme = VisualTheme.Forest;
		art.cellBase = new GameObject[] { Prefab("cell_base") };
		art.cellDecorMain = new GameObject[] { Prefab("cell_decor_main") };
		art.cellDecorRare = new GameObject[] { Prefab("cell_decor_rare") };

		BoardCells cells = board.AddComponent<BoardCells>();
		cells.cellObjectSystem = art;
		cells.prefabCell = CellPrefab();
		cells.prefabWall = Prefab("wall");
		cells.prefabDragHighlight = Prefab("drag_highlight");
		cells.prefabPath = Prefab<PathRenderer>("path");
		// The path prefab is typed as a hint path, and its four materials are blank.
		cells.prefabPath.pathType = PathType.Hint;
		Blanks(cells.prefabPath, "startMaterial", "forwardMaterial", "angleMaterial", "endMaterial");

		BoardBalls balls = board.AddComponent<BoardBalls>();
		balls.ballPrefab = Piece<BallView>("ball");
		balls.dwellerStaticPrefab = Prefab("dweller_static");
		balls.dwellerAnimPrefab = Prefab("dweller_anim");
		balls.dwellerAnimPrefab.AddComponent<Animation>();
		balls.warriorStaticPrefab = Prefab("warrior_static");
		balls.warriorAnimPrefab = Prefab("warrior_anim");
		balls.warriorAnimPrefab.AddComponent<Animation>();
		// The array has one slot per enum value and is indexed by (int)type. That holds only while
		// the values run from 0 without gaps.
		ArtefactType[] types = (ArtefactType[])Enum.GetValues(typeof(ArtefactType));
		balls.artefactPrefabs = new GameObject[types.Length];
		foreach (ArtefactType type in types)
		{
			GameObject piece = Piece<ArtefactView>(type.ToString());
			ArtefactView view = piece.GetComponent<ArtefactView>();
			Blanks(view, "monsterKillSwordPrefab", "monsterKillEffectPrefab", "fxStoneBreakPrefab", "fxWizardAttackPrefab", "flyingTextPrefab");
			string[] parts;
			// The builder parents the new "view" object under the piece, so the piece, which has
			// no renderer of its own, gets a coloured view child. Types listed in s_pieceParts get
			// their named parts under it; for example, Mutable gets ball_outer and ball_inner. A
			// type missing from the table gets no parts.
			Engine.CreatePrefab("view", go =>
			{
				go.transform.SetParent(piece.transform, false);
				go.AddComponent<MeshRenderer>().sharedMaterial = Mat(type.ToString());
				go.AddComponent<Animator>();
				foreach (string part in s_pieceParts.TryGetValue(type, out parts) ? parts : new string[0])
				{
					Art(part, go.transform);
				}
			});
			balls.artefactPrefabs[(int)type] = piece;
		}

		BoardEffects effects = board.AddComponent<BoardEffects>();
		// Five effects are plain blanks; the three smash effects below each carry a "smash" child.
		Blanks(effects, "prefabShuffleEffect", "prefabShieldEffect", "prefabChest", "prefabBigBooster", "prefabBonusEffect");
		effects.prefabSmashEffect = Prefab("prefabSmashEffect", "smash");
		effects.prefabSuperSmashEffect = Prefab("prefabSuperSmashEffect", "smash");
		effects.prefabMegaSmashEffect = Prefab("prefabMegaSmashEffect", "smash");
	}

	/// <summary>A ball or piece view prefab (no renderer of its own: the view object is a child) with its effect prefabs.</summary>
	private static GameObject Piece<T>(string name) where T : BallView
	{
		// A null builder leaves the root without a renderer or children; only the view component
		// is added.
		GameObject piece = Engine.CreatePrefab(name, null);
		T view = piece.AddComponent<T>();
		Blanks(view, "hammerParticleSystemPrefab", "bombParticleSystemPrefab", "fireParticleSystemPrefab", "tailParticleSystemPrefab",
			"teleportPrefab", "swapPrefab", "oneUnitDeletedPrefab");
		view.effectAppearPrefab = Prefab("effectAppearPrefab");
		// The appear effect carries a ParticleEmitter. Every ball and piece view moves with
		// changePositionTime 0.4.
		view.effectAppearPrefab.AddComponent<ParticleEmitter>();
		view.changePositionTime = 0.4f;
		return piece;
	}

	/// <summary>The cell prefab: CellView with the box collider the taps hit, and its blank art.</summary>
	private static CellView CellPrefab()
	{
		// The BoxCollider sits on the prefab root next to CellView, so every copied cell has one.
		CellView cell = Engine.CreatePrefab("cell", go => go.AddComponent<BoxCollider>()).AddComponent<CellView>();
		Blanks(cell, "flagPrefab", "spawnPointPrefab", "monsterSpawnPointPrefab", "plateSpawnPointPrefab", "plateCollectEffectPrefab",
			"clickEffectPrefab", "burningCellPrefab", "burningCellCoverPrefab", "lockingCellPrefab", "lockingCellCoverPrefab", "highlightPrefab",
			"highlightShapePrefab", "highlightShapeEffectPrefab", "highlightShapeLongEffectPrefab", "highlightComboShapeEffectPrefab",
			"highlightCountedShapeEffectPrefab", "highlightDelayedShapeEffectPrefab", "groundPrefab", "shotUpPrefab", "swirlPrefab",
			"swirlBlastPrefab", "crossLightningPrefab", "tutorSourcePrefab", "tutorTargetPrefab");
		// The plate prefab has SwordTile, SwordTileFull and HaloHolder children; the direction
		// prefab carries a MovingCellView.
		cell.platePrefab = Prefab("platePrefab", "SwordTile", "SwordTileFull", "HaloHolder");
		cell.plateParticleSystemPrefab = Prefab("plateParticleSystemPrefab");
		cell.plateParticleSystemPrefab.AddComponent<ParticleSystem>();
		cell.directionPrefab = Prefab("directionPrefab");
		cell.directionPrefab.AddComponent<MovingCellView>();
		return cell;
	}
}
