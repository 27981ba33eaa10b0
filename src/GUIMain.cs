/*
 * Draws the level editor's on-screen controls every frame and passes each user action to the
 * EditorController on the same GameObject. OnGUI calls the draw methods in a fixed order: the top
 * strip with the tool picker, the Create row with row and column combo boxes, the name and Params
 * row, the play, copy, tutorial and option toggles, and the bottom Save, Load and Back bar. Save,
 * Save and Play, and Save and Copy first check whether the board file already exists. If it does,
 * the action is stored in m_operation, the editor is blocked, and a modal confirmation window runs
 * the action when Ok is pressed.
 */
using UnityEngine;

public class GUIMain : MonoBehaviour
{
	private EditorController m_editorController;

	/// <summary>
	/// The action that ReplaceFileWindow runs when the user confirms overwriting an existing file.
	/// </summary>
	private enum Operation
	{
		None,
		Save,
		SaveAndPlay,
		Copy
	}

	/// <summary>
	/// Height of the top strip; topGuiHeight returns it, and DrawNewLevel also uses it as the width
	/// of its labels and combo boxes.
	/// </summary>
	public const float INVENTORY_HEIGHT = 60;
	public GUISkin guiSkin;
	public Texture[] toolbarTextures;

	private int m_selectedCellType;
	/// <summary>
	/// Index of the picked cell in toolbarTextures; the inventory button shows this icon.
	/// </summary>
	private int m_tool;

	private bool m_isToolbarVisible;
	private bool m_isGeneralView;
	private bool m_isNoAutoCollect;

	private GUIContent[] comboBoxListRows;
	private GUIContent[] comboBoxListCols;
	private GUIStyle listStyle = new GUIStyle();
	private ComboBoxUnityGUI comboBoxRows;
	private ComboBoxUnityGUI comboBoxCols;

	/// <summary>
	/// Vertical positions of the GUI rows, computed once in Init from ScreenSettings.
	/// </summary>
	private float m_newGameY;
	private float m_paramsY;
	private float m_playButtonY;
	private float m_toolbarY;
	private bool m_showFileExistsWindow;
	private Operation m_operation;

	public int selectedCellType
	{
		get
		{
			return m_selectedCellType;
		}
	}

	public float topGuiHeight
	{
		get
		{
			return INVENTORY_HEIGHT;
		}
	}

	/// <summary>
	/// Init runs before any OnGUI so that the combo boxes exist; UpdateLevel and UpdateFromLevel
	/// also read them.
	/// </summary>
	private void Awake()
	{
		Init();
	}

	// Use this for initialization
	private void Start()
	{
		// OnGUI dereferences this field without a null check, so the controller must sit on the
		// same GameObject.
		m_editorController = GetComponent<EditorController>();
	}

	private void OnGUI()
	{
		// The matrix is set first so that every rect below, built from ScreenSettings.width and
		// height, is scaled the same way.
		ScreenSettings.instance.SetGuiMatrix();

		GUI.skin = guiSkin;

		DrawInventory();
		DrawNewLevel();
		DrawSetParams();
		DrawPlayButton();

		// DrawToolbar runs last, so the modal replace window is requested after all the other
		// controls.
		DrawToolbar();
	}

	private void OnDestroy()
	{
		m_editorController = null;
	}

	public void UpdateLevel(BoardData level)
	{
		// A combo index plus 4 gives the board size, so the default index 5 yields 9 rows.
		level.rows = comboBoxRows.SelectedItemIndex + 4;
		level.cols = comboBoxCols.SelectedItemIndex + 4;
	}

	public void UpdateFromLevel(BoardData level)
	{
		// This is the inverse of UpdateLevel; level sizes from 4 to 12 map to the nine list
		// entries.
		comboBoxRows.SelectedItemIndex = level.rows - 4;
		comboBoxCols.SelectedItemIndex = level.cols - 4;
		m_isGeneralView = level.isGeneralView;
		m_isNoAutoCollect = level.isNoAutoCollect;
	}

	private void Init()
	{
		// Nine entries, labelled "4" through "12".
		comboBoxListRows = new GUIContent[9];
		for (int i = 0; i < comboBoxListRows.Length; i++)
		{
			comboBoxListRows[i] = new GUIContent((4 + i) + string.Empty);
		}
		comboBoxListCols = new GUIContent[9];
		for (int i = 0; i < comboBoxListCols.Length; i++)
		{
			comboBoxListCols[i] = new GUIContent((4 + i) + string.Empty);
		}

		listStyle.normal.textColor = Color.white;
		listStyle.onHover.background = listStyle.hover.background = new Texture2D(2, 2);
		listStyle.padding.left = listStyle.padding.right = listStyle.padding.top = listStyle.padding.bottom = 4;

		// Index 5 preselects "9", so a new board is 9 by 9 until the user changes it.
		int k = 5;
		int j = 5;
		comboBoxRows = new ComboBoxUnityGUI(comboBoxListRows[k], comboBoxListRows, "button", "box", listStyle);
		comboBoxRows.SelectedItemIndex = k;
		comboBoxCols = new ComboBoxUnityGUI(comboBoxListCols[j], comboBoxListCols, "button", "box", listStyle);
		comboBoxCols.SelectedItemIndex = j;

		float offsetTop = 20.0f;
		// Rows start below the top strip plus a square of side ScreenSettings.width, the area the
		// tool panel covers; with a width of 640, Create sits at 720, params at 770 and play at
		// 810.
		m_newGameY = ScreenSettings.width + INVENTORY_HEIGHT + offsetTop;
		m_paramsY = m_newGameY + 50.0f;
		m_playButtonY = m_paramsY + 40.0f;
		m_toolbarY = ScreenSettings.height - 50.0f;
	}

	private void DrawInventory()
	{
		// Nothing is drawn in the strip until a board exists.
		if (m_editorController.boardData == null)
		{
			return;
		}

		float spacing = 5.0f;
		Rect inventoryRect = new Rect(spacing, spacing, ScreenSettings.width - spacing * 2.0f, INVENTORY_HEIGHT - spacing * 2.0f);

		GUI.BeginGroup(inventoryRect);
		{
			Rect toolbarRect = new Rect(0.0f, 0.0f, inventoryRect.height, inventoryRect.height);
			if (GUI.Button(toolbarRect, toolbarTextures[m_tool]))
			{
				m_isToolbarVisible = !m_isToolbarVisible;

				// Resetting the flag keeps this click from being read as a grid selection by the
				// GUI.changed check further down.
				GUI.changed = false;
			}

			toolbarRect.x += toolbarRect.width + 20.0f;
			toolbarRect.width = inventoryRect.width - toolbarRect.x;
			GUI.Label(toolbarRect, m_editorController.boardData.typeKindString);
		}
		GUI.EndGroup();

		if (m_isToolbarVisible)
		{
			// The tool panel is a width-by-width square directly under the strip.
			Rect rect = new Rect(0.0f, INVENTORY_HEIGHT, ScreenSettings.width, ScreenSettings.width);
			GUI.BeginGroup(rect);
			{
				rect.y = 0.0f;
				GUI.Box(rect, "");

				int gridCols = 7;
				// The panel is 50 units high per grid row; 16 textures in 7 columns need 3 rows,
				// which gives 150.
				float gridHeight = Mathf.Ceil((float)(toolbarTextures.Length) / (float)gridCols) * 50.0f;
				m_tool = GUI.SelectionGrid(new Rect(spacing, spacing, gridCols*50f, gridHeight), m_tool, toolbarTextures, gridCols);
				// GUI.changed is true here only after the user picks a grid cell, so a pick closes
				// the panel.
				if (GUI.changed)
				{
					m_isToolbarVisible = false;
					GUI.changed = false;

					int oldCellType = m_selectedCellType;
					// Grid indices follow the order of toolbarTextures; an index above 15 leaves
					// the cell type unchanged, but the controller is still notified.
					switch (m_tool)
					{
						case 0:
						m_selectedCellType = CellType.Road;
						break;

						case 1:
						m_selectedCellType = CellType.Empty;
						break;

						case 2:
						m_selectedCellType = CellType.Hole;
						break;

						case 3:
						m_selectedCellType = CellType.Block;
						break;

						case 4:
						m_selectedCellType = CellType.BlueBead;
						break;

						case 5:
						m_selectedCellType = CellType.GreenBead;
						break;

						case 6:
						m_selectedCellType = CellType.RedBead;
						break;

						case 7:
						m_selectedCellType = CellType.BlackBead;
						break;

						case 8:
						m_selectedCellType = CellType.BlueBox;
						break;

						case 9:
						m_selectedCellType = CellType.GreenBox;
						break;

						case 10:
						m_selectedCellType = CellType.RedBox;
						break;

						case 11:
						m_selectedCellType = CellType.BlackBox;
						break;

						case 12:
						m_selectedCellType = CellType.BlueBeadThrower;
						break;

						case 13:
						m_selectedCellType = CellType.GreenBeadThrower;
						break;

						case 14:
						m_selectedCellType = CellType.RedBeadThrower;
						break;

						case 15:
						m_selectedCellType = CellType.BlackBeadThrower;
						break;
					}
					// The controller receives both the previous and the new cell type.
					m_editorController.OnInventoryChanged(oldCellType, m_selectedCellType);
				}
			}
			GUI.EndGroup();
		}
	}

	private void DrawNewLevel()
	{
		float spacing = 5.0f;
		float height = 35.0f;

		Rect newGameRect = new Rect(spacing, m_newGameY, 100.0f, height);
		// Create is drawn even when no board is loaded.
		if (GUI.Button(newGameRect, "Create"))
		{
			m_isToolbarVisible = false;
			m_editorController.Create();
		}

		newGameRect.x += newGameRect.width + spacing + 20.0f;
		newGameRect.width = INVENTORY_HEIGHT;
		GUI.Label(newGameRect, "ROWS:");

		newGameRect.x += newGameRect.width + spacing;
		// The combo box's selection is read later by UpdateLevel.
		comboBoxRows.Show(newGameRect);

		newGameRect.x += newGameRect.width + spacing + 20.0f;
		GUI.Label(newGameRect, "COLS:");

		newGameRect.x += newGameRect.width + spacing;
		comboBoxCols.Show(newGameRect);
	}

	private void DrawSetParams()
	{
		if (m_editorController.boardData == null)
		{
			return;
		}

		float spacing = 5.0f;
		float height = 35.0f;
		float width = 100.0f;
		float nameWidth = 70.0f;

		Rect rect = new Rect(spacing, m_paramsY, nameWidth, height);
		GUI.Label(rect, "Name");
		
		rect.x += rect.width + spacing;
		rect.width = 250.0f;
		// Edits are written straight into the board's name on every frame.
		m_editorController.boardData.name = GUI.TextField(rect, m_editorController.boardData.name);

		rect.x += rect.width + spacing;
		rect.width = width;
		if (GUI.Button(rect, "Params"))
		{
			m_isToolbarVisible = false;
			m_editorController.ShowParams(true);
		}
	}

	private void DrawPlayButton()
	{
		float spacing = 5.0f;
		float height = 35.0f;
		float width = 150.0f;
		Rect rect = new Rect(spacing, m_playButtonY, width, height);
		// The button is drawn before the null test, so with no board a click does nothing; Use
		// consumes the event so later controls in this pass don't react to it.
		if (GUI.Button(rect, "Save and Play") && m_editorController.boardData != null)
		{
			Event.current.Use();
			
			m_isToolbarVisible = false;
			// The code saves at once when there is no existing file or when the name matches the
			// level being edited; otherwise it asks for confirmation.
			if (!m_editorController.BoardDataExists() || m_editorController.boardData.fullName == m_editorController.levelName)
			{
				m_editorController.SaveBoardData();
				m_editorController.PlayEditedGame();
			}
			else
			{
				m_operation = Operation.SaveAndPlay;
				m_showFileExistsWindow = true;
				// isBlocked mirrors the window flag, and both are cleared together in
				// ReplaceFileWindow.
				m_editorController.isBlocked = m_showFileExistsWindow;
			}
		}

		if (m_editorController.boardData != null)
		{
			// Copy is offered only for a saved board with a non-empty name that differs from
			// levelName.
			if (m_editorController.boardData.saved && m_editorController.boardData.name.Length > 0 && m_editorController.boardData.fullName != m_editorController.levelName)
			{
				Rect copyRect = new Rect(spacing, m_playButtonY + height + spacing * 2.0f, width, height);
				if (GUI.Button(copyRect, "Save and Copy"))
				{
					m_isToolbarVisible = false;
					if (!m_editorController.BoardDataExists())
					{
						m_editorController.CopyBoardData();
					}
					else
					{
						m_operation = Operation.Copy;
						m_showFileExistsWindow = true;
						m_editorController.isBlocked = m_showFileExistsWindow;
					}
				}
			}

			rect.x += spacing + rect.width;
			rect.width = 100.0f;
			if (GUI.Button(rect, "Tutorial"))
			{
				m_isToolbarVisible = false;

				// The board is saved before the tutorial is shown.
				m_editorController.SaveBoardData();
				m_editorController.ShowTutorial(true);
			}

			rect.x += spacing * 2.0f + rect.width;
			rect.width = 200.0f;
			// GUI.changed is cleared before each toggle, so the check below reflects only that
			// toggle.
			GUI.changed = false;
			m_isGeneralView = GUI.Toggle(rect, m_isGeneralView, " General view");
			if (GUI.changed)
			{
				m_editorController.boardData.isGeneralView = m_isGeneralView;
			}

			rect.y += spacing + rect.height;
			GUI.changed = false;
			m_isNoAutoCollect = GUI.Toggle(rect, m_isNoAutoCollect, " No Autocollect");
			if (GUI.changed)
			{
				m_editorController.boardData.isNoAutoCollect = m_isNoAutoCollect;
			}
		}
	}

	private void DrawToolbar()
	{
		float spacing = 5.0f;
		float height = 35.0f;
		float width = 100.0f;
		Rect rect = new Rect(spacing, m_toolbarY, width, height);
		if (GUI.Button(rect, "Save") && m_editorController.boardData != null)
		{
			m_isToolbarVisible = false;
			if (!m_editorController.BoardDataExists() || m_editorController.boardData.fullName == m_editorController.levelName)
			{
				m_editorController.SaveBoardData();
			}
			else
			{
				m_operation = Operation.Save;
				m_showFileExistsWindow = true;
				m_editorController.isBlocked = m_showFileExistsWindow;
			}
		}

		if (m_editorController.boardData != null && m_editorController.boardData.saved)
		{
			rect.x += rect.width + spacing;
			GUI.Label(rect, "Saved");
		}

		// Load sits two button widths from the right edge: with a width of 640, Load is at 430 and
		// Back at 535.
		rect.x = ScreenSettings.width - spacing - rect.width - spacing - rect.width;
		if (GUI.Button(rect, "Load"))
		{
			m_isToolbarVisible = false;
			m_editorController.ShowBoardDataList(true);
		}

		rect.x = ScreenSettings.width - spacing - rect.width;
		if (GUI.Button(rect, "Back"))
		{
			m_isToolbarVisible = false;
			m_editorController.GoToLevelMenu();
		}

		if (m_showFileExistsWindow)
		{
			// The window with id 0 is drawn while the flag stays set and is centred by
			// GetReplaceWindowRect.
			GUI.ModalWindow(0, GetReplaceWindowRect(), ReplaceFileWindow, string.Empty);
		}
	}

	private Rect GetReplaceWindowRect()
	{
		int windowWidth = 440;
		int windowHeight = 150;
		// The window is centred; with a screen width of 640, x is (640 − 440) / 2 = 100.
		return new Rect((ScreenSettings.width - windowWidth) * 0.5f, (ScreenSettings.height - windowHeight) * 0.5f, windowWidth, windowHeight);
	}

	private void ReplaceFileWindow(int windowId)
	{
		// The window is opened only from branches that checked boardData, so fullName is read
		// without a null test.
		GUI.Label(new Rect(20.0f, 30.0f, 420.0f, 35.0f), "File '" + m_editorController.boardData.fullName + "' exists. Replace?");

		if (GUI.Button(new Rect(20.0f, 100.0f, 100.0f, 35.0f), "Ok"))
		{
			Event.current.Use();
			
			m_showFileExistsWindow = false;
			m_editorController.isBlocked = m_showFileExistsWindow;
			// Ok runs the stored action; None only closes the window.
			if (m_operation == Operation.Copy)
			{
				m_editorController.CopyBoardData();
			}
			else if (m_operation == Operation.Save)
			{
				m_editorController.SaveBoardData();
			}
			else if (m_operation == Operation.SaveAndPlay)
			{
				m_editorController.SaveBoardData();
				m_editorController.PlayEditedGame();
			}
		}

		// Cancel closes the window and unblocks the editor without saving; m_operation keeps its
		// value until the next request overwrites it.
		if (GUI.Button(new Rect(320.0f, 100.0f, 100.0f, 35.0f), "Cancel"))
		{
			Event.current.Use();
			
			m_showFileExistsWindow = false;
			m_editorController.isBlocked = m_showFileExistsWindow;
		}
	}
}
