using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The tutorial editor's panel (IMGUI, like GUIMain). At the top: the step number, the current step's text of the
/// picked text type, and "Close tutorial". Under the board: the tool tabs. Balls, Monsters, Artefacts, Colors and
/// Actions say what a click on a board cell does (GetToolData); Steps goes through the step list; Inventory,
/// Figures, GameInfoElements and TextTypes set what the step holds. Step values go straight into the step's dict
/// under the keys TutorialStep.ParseData reads; the board goes in on each step change
/// (EditorController.OnTutorialStepChanging / OnTutorialStepChanged).
/// </summary>
public class GUITutorial : MonoBehaviour
{
	public const float MARGIN = 5.0f;
	public const float TEXT_WIDTH = 300.0f;
	public const int GRID_COLS = 4;
	public const string NO_INVENTORY = "No inventory";
	public const string NO_FIGURE = "No figure";

	public GUISkin guiSkin;

	private EditorController m_editorController;

	private EditorTutorialTool m_tool = EditorTutorialTool.Balls;
	private EditorTutorialAction m_action = EditorTutorialAction.Delete;
	private int m_colorType;
	private ArtefactType m_monsterType = ArtefactType.ColorMonster1;
	private ArtefactType m_artefactType = ArtefactType.Stone;
	private TutorTextType m_textType = TutorTextType.Step;
	private bool m_close;

	// the cell of a piece with more colours, waiting for the pick in the colour window
	private EditorCellView m_colorCell;
	private int m_colorNum;

	private string[] m_toolNames;
	private string[] m_actionNames;
	private string[] m_colorNames;
	private IList<ArtefactType> m_monsters;
	private string[] m_monsterNames;
	private IList<ArtefactType> m_artefacts;
	private string[] m_artefactNames;
	private InventoryType[] m_inventoryTypes;
	private string[] m_inventoryNames;
	private string[] m_figureNames;
	private string[] m_infoNames;
	private string[] m_textTypeNames;

	/// <summary>
	/// UpdateFromTutorial comes in the same call that enables this panel, before any Start, so the controller is
	/// fetched here.
	/// </summary>
	private void Awake()
	{
		m_editorController = GetComponent<EditorController>();

		m_toolNames = Enum.GetNames(typeof(EditorTutorialTool));
		m_actionNames = Enum.GetNames(typeof(EditorTutorialAction));
		m_colorNames = new string[BallColors.Count];
		for (int i = 0; i < m_colorNames.Length; i++)
		{
			m_colorNames[i] = "Color " + (i + 1);
		}
		m_monsters = ArtefactModel.GetMonsters();
		m_monsterNames = Names(m_monsters);
		m_artefacts = ArtefactModel.GetTerminatorArtefacts();
		m_artefactNames = Names(m_artefacts);
		m_inventoryTypes = (InventoryType[])Enum.GetValues(typeof(InventoryType));
		m_inventoryNames = WithNone(NO_INVENTORY, Enum.GetNames(typeof(InventoryType)));
		m_figureNames = WithNone(NO_FIGURE, Enum.GetNames(typeof(FType)));
		m_infoNames = Enum.GetNames(typeof(GameInfoElement));
		m_textTypeNames = Enum.GetNames(typeof(TutorTextType));
	}

	private void OnDestroy()
	{
		m_editorController = null;
		m_colorCell = null;
	}

	private static string[] Names(IList<ArtefactType> types)
	{
		string[] names = new string[types.Count];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = types[i].ToString();
		}
		return names;
	}

	private static string[] WithNone(string none, string[] names)
	{
		string[] result = new string[names.Length + 1];
		result[0] = none;
		names.CopyTo(result, 1);
		return result;
	}

	/// <summary>
	/// Puts a value into the step's dict (null takes the key out); a dict left with no keys makes the step empty
	/// again. The caller lets the step parse the keys it reads.
	/// </summary>
	public static void SetStepValue(TutorialStep step, string key, object value)
	{
		if (value != null)
		{
			if (step.dict == null)
			{
				step.dict = new Dictionary<string, object>();
			}
			step.dict[key] = value;
		}
		else if (step.dict != null)
		{
			step.dict.Remove(key);
			if (step.dict.Count == 0)
			{
				step.dict = null;
			}
		}
	}

	public TutorialToolData GetToolData()
	{
		TutorialToolData toolData = new TutorialToolData();
		toolData.tool = m_tool;
		toolData.action = m_action;
		toolData.colorType = m_colorType;
		toolData.artefactType = m_tool == EditorTutorialTool.Monsters ? m_monsterType : m_artefactType;
		return toolData;
	}

	/// <summary>
	/// The step's "inv" follows its inventory field, also when the controller dropped it for a source.
	/// </summary>
	public void UpdateTutorialInventory()
	{
		TutorialStep step = m_editorController.tutorial.currentStep;
		if (step == null)
		{
			return;
		}
		SetStepValue(step, "inv", step.inventory == null ? null : step.inventory.Value.ToString());
		step.ParseData();
	}

	/// <summary>
	/// The Colors tool on a piece with more than one colour asks which one to paint.
	/// </summary>
	public void ValidateColorNum(EditorCellView cell, int colorNum)
	{
		m_colorCell = cell;
		m_colorNum = colorNum;
	}

	/// <summary>
	/// A newly opened tutorial shows its first step; one with no steps gets an empty one.
	/// </summary>
	public void UpdateFromTutorial()
	{
		Tutorial tutorial = m_editorController.tutorial;
		m_colorCell = null;
		if (tutorial.Count == 0)
		{
			tutorial.AddAndSetCurrent();
		}
		else
		{
			tutorial.FirstStep();
		}
		m_editorController.OnTutorialStepChanged();
	}

	private void OnGUI()
	{
		Tutorial tutorial = m_editorController.tutorial;
		if (tutorial == null || tutorial.currentStep == null)
		{
			return;
		}
		TutorialStep step = tutorial.currentStep;

		ScreenSettings.instance.SetGuiMatrix();
		GUI.skin = guiSkin;

		GUILayout.BeginArea(new Rect(MARGIN, MARGIN, ScreenSettings.width - MARGIN * 2.0f, GUIMain.INVENTORY_HEIGHT - MARGIN));
		GUILayout.BeginHorizontal();
		{
			GUILayout.Label("Step " + (tutorial.currentStepNum + 1) + " of " + tutorial.Count);
			string text = step.tutorText.GetText(m_textType);
			string newText = GUILayout.TextField(text, GUILayout.Width(TEXT_WIDTH));
			if (newText != text)
			{
				SetText(step, newText);
			}
			if (GUILayout.Button("Close tutorial"))
			{
				m_close = true;
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();

		// The tools sit under the board, which is as high as the screen is wide.
		float top = GUIMain.INVENTORY_HEIGHT + ScreenSettings.width;
		GUILayout.BeginArea(new Rect(MARGIN, top, ScreenSettings.width - MARGIN * 2.0f, ScreenSettings.height - top - MARGIN));
		m_tool = (EditorTutorialTool)GUILayout.SelectionGrid((int)m_tool, m_toolNames, 5);
		DrawTool(tutorial, step);
		GUILayout.EndArea();

		if (m_colorCell != null)
		{
			GUI.ModalWindow(0, new Rect((ScreenSettings.width - 440.0f) * 0.5f, (ScreenSettings.height - 150.0f) * 0.5f, 440.0f, 150.0f),
				ColorWindow, string.Empty);
		}

		// Closing ends the tutorial, so it waits until the panel is drawn.
		if (m_close)
		{
			m_close = false;
			m_editorController.OnTutorialStepChanging();
			m_editorController.ShowTutorial(false);
		}
	}

	private void DrawTool(Tutorial tutorial, TutorialStep step)
	{
		switch (m_tool)
		{
			case EditorTutorialTool.Balls:
			case EditorTutorialTool.Colors:
				m_colorType = GUILayout.SelectionGrid(m_colorType, m_colorNames, GRID_COLS);
				break;

			case EditorTutorialTool.Monsters:
				m_monsterType = TypeGrid(m_monsters, m_monsterNames, m_monsterType);
				m_colorType = GUILayout.SelectionGrid(m_colorType, m_colorNames, GRID_COLS);
				GUILayout.Label("Monsters put on: " + m_editorController.totalEmittedMonsters + ", in the queue: "
					+ m_editorController.boardData.parameters.monsterQueue.GetTotalMonstersCount());
				break;

			case EditorTutorialTool.Artefacts:
				m_artefactType = TypeGrid(m_artefacts, m_artefactNames, m_artefactType);
				m_colorType = GUILayout.SelectionGrid(m_colorType, m_colorNames, GRID_COLS);
				break;

			case EditorTutorialTool.Actions:
				m_action = (EditorTutorialAction)GUILayout.SelectionGrid((int)m_action, m_actionNames, GRID_COLS);
				break;

			case EditorTutorialTool.Steps:
				DrawSteps(tutorial);
				break;

			case EditorTutorialTool.Inventory:
				DrawInventory(step);
				break;

			case EditorTutorialTool.Figures:
				int figure = step.figureKey == null ? 0 : Array.IndexOf(m_figureNames, step.figureKey);
				int newFigure = GUILayout.SelectionGrid(figure, m_figureNames, 7);
				if (newFigure != figure)
				{
					SetStepValue(step, "fkey", newFigure == 0 ? null : m_figureNames[newFigure]);
					step.ParseData();
				}
				break;

			case EditorTutorialTool.GameInfoElements:
				int info = (int)step.gameInfoElement;
				int newInfo = GUILayout.SelectionGrid(info, m_infoNames, GRID_COLS);
				if (newInfo != info)
				{
					SetStepValue(step, "inf", newInfo == (int)GameInfoElement.NoInfo ? null : m_infoNames[newInfo]);
					step.ParseData();
				}
				break;

			case EditorTutorialTool.TextTypes:
				m_textType = (TutorTextType)GUILayout.SelectionGrid((int)m_textType, m_textTypeNames, GRID_COLS);
				break;
		}
	}

	private static ArtefactType TypeGrid(IList<ArtefactType> types, string[] names, ArtefactType type)
	{
		return types[Mathf.Max(0, GUILayout.SelectionGrid(types.IndexOf(type), names, GRID_COLS))];
	}

	/// <summary>
	/// A new or inserted step is empty: it shows the board as it is, and the game leaves the board as it is at an
	/// empty step. "Copy prev step" gives the current step the step before it.
	/// </summary>
	private void DrawSteps(Tutorial tutorial)
	{
		int n = tutorial.currentStepNum;
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Prev step") && n > 0)
		{
			m_editorController.OnTutorialStepChanging();
			tutorial.SetCurrentStep(n - 1);
			m_editorController.OnTutorialStepChanged();
		}
		if (GUILayout.Button("Next step") && n + 1 < tutorial.Count)
		{
			m_editorController.OnTutorialStepChanging();
			tutorial.NextStep();
			m_editorController.OnTutorialStepChanged();
		}
		if (GUILayout.Button("Add step"))
		{
			m_editorController.OnTutorialStepChanging();
			tutorial.AddAndSetCurrent();
			m_editorController.OnTutorialStepChanged();
		}
		if (GUILayout.Button("Insert step"))
		{
			m_editorController.OnTutorialStepChanging();
			tutorial.InsertBeforeAndSetCurrent(n);
			m_editorController.OnTutorialStepChanged();
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Copy prev step") && n > 0)
		{
			tutorial.CopyFromTo(n - 1, n);
			m_editorController.OnTutorialStepChanged();
		}
		if (GUILayout.Button("Delete step"))
		{
			tutorial.RemoveStep(n);
			if (tutorial.Count == 0)
			{
				tutorial.AddAndSetCurrent();
			}
			else
			{
				tutorial.SetCurrentStep(Mathf.Min(n, tutorial.Count - 1));
			}
			m_editorController.OnTutorialStepChanged();
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// The booster the step gives ("inv") and how many ("invc"); a step with a booster has no source on the board.
	/// </summary>
	private void DrawInventory(TutorialStep step)
	{
		int inventory = step.inventory == null ? 0 : Array.IndexOf(m_inventoryTypes, step.inventory.Value) + 1;
		int newInventory = GUILayout.SelectionGrid(inventory, m_inventoryNames, GRID_COLS);
		if (newInventory != inventory)
		{
			step.inventory = newInventory == 0 ? (InventoryType?)null : m_inventoryTypes[newInventory - 1];
			UpdateTutorialInventory();
			m_editorController.TutorialInventoryChanged();
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label("Count");
		string count = GUILayout.TextField(step.inventoryToAdd.ToString(), GUILayout.Width(50.0f));
		int newCount;
		if (int.TryParse(count, out newCount) && newCount != step.inventoryToAdd)
		{
			SetStepValue(step, "invc", newCount);
			step.ParseData();
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// The texts go as "tt" (text type name -> text); a single "t" text becomes the Step text there.
	/// </summary>
	private void SetText(TutorialStep step, string text)
	{
		step.tutorText.SetText(m_textType, text);
		IDictionary<string, object> texts = step.tutorText.ToDict();
		SetStepValue(step, "t", null);
		SetStepValue(step, "tt", texts);
		step.ParseData();
	}

	private void ColorWindow(int windowId)
	{
		GUI.Label(new Rect(20.0f, 30.0f, 400.0f, 35.0f), "The piece has " + m_colorNum + " colors. Which one?");

		if (GUI.Button(new Rect(20.0f, 100.0f, 120.0f, 35.0f), "Ball color"))
		{
			ApplyColor(0);
		}
		if (GUI.Button(new Rect(160.0f, 100.0f, 120.0f, 35.0f), "Next color"))
		{
			ApplyColor(1);
		}
		if (GUI.Button(new Rect(300.0f, 100.0f, 120.0f, 35.0f), "Cancel color"))
		{
			m_colorCell = null;
		}
	}

	private void ApplyColor(int colorIndex)
	{
		TutorialToolData toolData = GetToolData();
		toolData.colorIndex = colorIndex;
		m_editorController.ApplyTutorialToolToBall(m_colorCell, toolData);
		m_colorCell = null;
	}
}
