using UnityEngine;

/// <summary>
/// The level editor's objects of GameScene, under EditorContainer: the object tagged "EditorController" (EditorController
/// with its IMGUI panels GUIMain, GUIParams, GUIBoards and GUITutorial) and the board tagged "EditorBoard"
/// (EditorBoardCells, EditorBoardBalls) with the cell, wall, ball and piece prefabs (one blank piece serves every type). The tool grid's textures are named after the
/// tools (GUIMain's order), so the IMGUI buttons read "[Wall]", "[Ground]" ...
/// </summary>
public static partial class Scenes
{
	private static readonly int[] s_editorTools =
	{
		CellType.Road, CellType.Empty, CellType.Hole, CellType.Block, CellType.BlueBead, CellType.GreenBead, CellType.RedBead,
		CellType.BlackBead, CellType.BlueBox, CellType.GreenBox, CellType.RedBox, CellType.BlackBox, CellType.BlueBeadThrower,
		CellType.GreenBeadThrower, CellType.RedBeadThrower, CellType.BlackBeadThrower
	};

	private static void BuildEditor(GameObject container)
	{
		GameObject editor = Obj("EditorController", container.transform, "EditorController");
		editor.AddComponent<EditorController>();
		GUIMain main = editor.AddComponent<GUIMain>();
		main.guiSkin = new GUISkin { name = "editor" };
		main.toolbarTextures = new Texture[s_editorTools.Length];
		for (int i = 0; i < s_editorTools.Length; i++)
		{
			main.toolbarTextures[i] = new Texture2D(1, 1) { name = ((EditorInventoryItemType)s_editorTools[i]).ToString() };
		}
		editor.AddComponent<GUIParams>().guiSkin = main.guiSkin;
		editor.AddComponent<GUIBoards>().guiSkin = main.guiSkin;
		editor.AddComponent<GUITutorial>().guiSkin = main.guiSkin;

		GameObject board = Obj("EditorBoard", container.transform, "EditorBoard");
		EditorBoardCells cells = board.AddComponent<EditorBoardCells>();
		EditorBoardBalls balls = board.AddComponent<EditorBoardBalls>();
		balls.ballPrefab = Prefab("editor_ball");
		balls.artefactPrefab = Prefab("editor_piece");
		cells.prefabCell = Prefab<EditorCellView>("editor_cell");
		cells.prefabCell.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1.5f);
		Blanks(cells.prefabCell, "spawnPointPrefab", "monsterSpawnPointPrefab", "plateSpawnPointPrefab", "artefactDiggerSpawnPointPrefab",
			"artefactDragonSpawnPointPrefab", "sourcePrefab", "targetPrefab", "flagPrefab", "platePrefab", "swirlPrefab", "infoElementPrefab",
			"burningCellPrefab", "lockingCellPrefab", "directionPrefab", "shotUpPrefab");
		cells.prefabWall = Prefab<EditorWallView>("editor_wall");
		cells.prefabWall.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.2f, 1.5f, 1.5f);
	}
}
