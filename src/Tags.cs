/*
 * Holds string constants, each equal to its own identifier, for objects in the game scene, menus,
 * editor, audio, lighting and effects, so code can refer to these names through constants instead
 * of repeated literals.
 */
using UnityEngine;

public class Tags
{
	/// <summary>
	/// Game controller and the game background pieces.
	/// </summary>
	public const string GameController = "GameController";
	public const string GameBgTop = "GameBgTop";
	public const string GameBgBottom = "GameBgBottom";
	public const string GameBgCenter = "GameBgCenter";

	/// <summary>
	/// Level intro backgrounds, cameras and board contents.
	/// </summary>
	public const string LevelIntroBgTop = "LevelIntroBgTop";
	public const string LevelIntroBgBottom = "LevelIntroBgBottom";
	public const string GameEffectCamera = "GameEffectCamera";
	public const string MapIntroCamera = "MapIntroCamera";
	public const string Board = "Board";
	public const string Ball = "Ball";
	public const string Cell = "Cell";
	public const string Wall = "Wall";
	public const string Artefact = "Artefact";

	public const string MenuController = "MenuController";
	public const string RegularGifts = "RegularGifts";

	/// <summary>
	/// Screen containers and map scenery.
	/// </summary>
	public const string GameContainer = "GameContainer";
	public const string LevelIntroContainer = "LevelIntroContainer";
	public const string ShopContainer = "ShopContainer";
	public const string MainMenuContainer = "MainMenuContainer";
	public const string LevelMenuContainer = "LevelMenuContainer";
	public const string MapContainer = "MapContainer";
	public const string MapGround = "MapGround";
	public const string Sky = "Sky";

	/// <summary>
	/// Level editor objects.
	/// </summary>
	public const string EditorBoard = "EditorBoard";
	public const string EditorContainer = "EditorContainer";
	public const string EditorController = "EditorController";

	public const string AudioMusic = "AudioMusic";
	public const string AudioSound = "AudioSound";
	public const string MainLight = "MainLight";
	public const string LivesSystem = "LivesSystem";

	/// <summary>
	/// Effect objects.
	/// </summary>
	public const string FxDust = "FxDust";
	public const string FxMagic = "FxMagic";
	public const string FxFireworks = "FxFireworks";
}
