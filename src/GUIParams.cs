using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The level parameters panel (IMGUI, like GUIMain): a text field for each number of BoardData.parameters (colours,
/// new balls, chain length, moves, targets, plates, figures, difficulty, rubies) and the monster queue, a row per
/// entry: its type (pressing it opens the monster types), count, length (pythons), "Add after" and "Delete".
/// "Close params" goes back to the level (EditorController.ShowParams(false)).
/// </summary>
public class GUIParams : MonoBehaviour
{
	public const float MARGIN = 10.0f;
	public const float LABEL_WIDTH = 140.0f;
	public const float FIELD_WIDTH = 50.0f;

	public GUISkin guiSkin;

	private EditorController m_editorController;
	private IList<ArtefactType> m_monsters;
	private string[] m_monsterLabels;

	/// <summary>
	/// The panel starts disabled (EditorController.Awake), so nothing waits for Start.
	/// </summary>
	private void Awake()
	{
		m_editorController = GetComponent<EditorController>();
		m_monsters = ArtefactModel.GetMonsters();
		m_monsterLabels = new string[m_monsters.Count];
		for (int i = 0; i < m_monsterLabels.Length; i++)
		{
			m_monsterLabels[i] = new MonsterParam(m_monsters[i]).label;
		}
	}

	private void OnDestroy()
	{
		m_editorController = null;
	}

	private void OnGUI()
	{
		BoardData boardData = m_editorController.boardData;
		if (boardData == null)
		{
			return;
		}
		BoardDataParams p = boardData.parameters;

		ScreenSettings.instance.SetGuiMatrix();
		GUI.skin = guiSkin;

		GUILayout.BeginArea(new Rect(MARGIN, MARGIN, ScreenSettings.width - MARGIN * 2.0f, ScreenSettings.height - MARGIN * 2.0f));
		GUILayout.Label(boardData.typeKindString + "  " + boardData.name);

		p.numColors = IntField("Colors", p.numColors);
		p.numAddNew = IntField("New balls", p.numAddNew);
		p.chainLength = IntField("Chain length", p.chainLength);
		p.playerMoves = IntField("Moves", p.playerMoves);
		p.playerCommonTarget = IntField("Common target", p.playerCommonTarget);

		GUILayout.BeginHorizontal();
		GUILayout.Label("Color targets", GUILayout.Width(LABEL_WIDTH));
		for (int i = 0; i < p.playerTargets.Length; i++)
		{
			p.playerTargets[i] = IntValue(p.playerTargets[i]);
		}
		GUILayout.EndHorizontal();

		p.plates = IntField("Plates", p.plates);
		p.figures = IntField("Figures", p.figures);
		p.difficulty = IntField("Difficulty", p.difficulty);

		GUILayout.BeginHorizontal();
		GUILayout.Label("Rubies full", GUILayout.Width(LABEL_WIDTH));
		p.rubyFull = FloatValue(p.rubyFull);
		GUILayout.Label("factors");
		for (int i = 0; i < p.rubyFactors.Length; i++)
		{
			p.rubyFactors[i] = FloatValue(p.rubyFactors[i]);
		}
		GUILayout.EndHorizontal();

		DrawMonsterQueue(p.monsterQueue);

		bool close = GUILayout.Button("Close params");
		GUILayout.EndArea();

		if (close)
		{
			m_editorController.ShowParams(false);
		}
	}

	/// <summary>
	/// Entries are added and deleted after the rows are drawn, so the rows of this pass stay as they were.
	/// </summary>
	private void DrawMonsterQueue(MonsterQueue queue)
	{
		GUILayout.Label("Monsters (count, length)");
		int addAfter = -1;
		MonsterParam delete = null;
		for (int i = 0; i < queue.Count; i++)
		{
			MonsterParam mp = queue[i];
			GUILayout.BeginHorizontal();
			if (GUILayout.Button((i + 1) + ". " + mp.label, GUILayout.Width(LABEL_WIDTH)))
			{
				// One entry picks its type at a time.
				bool selecting = !mp.isSelectingType;
				for (int j = 0; j < queue.Count; j++)
				{
					queue[j].isSelectingType = false;
				}
				mp.isSelectingType = selecting;
			}
			mp.count = IntValue(mp.count);
			// Only a multi-cell monster is longer than one cell.
			if (ArtefactModel.IsMultiCell(mp.type))
			{
				mp.length = IntValue(mp.length);
			}
			if (GUILayout.Button("Add after " + (i + 1)))
			{
				addAfter = i;
			}
			// The queue keeps at least one entry.
			if (queue.Count > 1 && GUILayout.Button("Delete " + (i + 1)))
			{
				delete = mp;
			}
			GUILayout.EndHorizontal();

			if (mp.isSelectingType)
			{
				int index = GUILayout.SelectionGrid(m_monsters.IndexOf(mp.type), m_monsterLabels, 4);
				if (index >= 0 && m_monsters[index] != mp.type)
				{
					mp.ChangeType(m_monsters[index]);
					mp.isSelectingType = false;
				}
			}
		}

		if (addAfter >= 0)
		{
			queue.Add(new MonsterParam(queue[addAfter].type), queue[addAfter], false);
		}
		if (delete != null)
		{
			queue.Remove(delete);
		}
	}

	private int IntField(string label, int value)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(label, GUILayout.Width(LABEL_WIDTH));
		value = IntValue(value);
		GUILayout.EndHorizontal();
		return value;
	}

	/// <summary>
	/// Text that is not a number keeps the value.
	/// </summary>
	private int IntValue(int value)
	{
		string text = GUILayout.TextField(value.ToString(), GUILayout.Width(FIELD_WIDTH));
		int result;
		return int.TryParse(text, out result) ? result : value;
	}

	private float FloatValue(float value)
	{
		string text = GUILayout.TextField(value.ToString(CultureInfo.InvariantCulture), GUILayout.Width(FIELD_WIDTH));
		float result;
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : value;
	}
}
