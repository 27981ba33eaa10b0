/*
 * Draws the map screen's immediate-mode GUI: a bottom toolbar for music, sound and quit, a
 * top-right column of edit buttons, and a centred menu for editing the level at a map checkpoint.
 * Start caches the MapController, prepares screen scaling and the music source, then Init lays out
 * the rectangles in GUI space and keeps mouse-space copies for hit testing. Each OnGUI call
 * applies the scaled matrix and skin, then draws the checkpoint menu only while
 * ShowEditCheckPointMenu has opened it. The flags m_isSet, m_isInsert, m_isAdd and m_isDelete
 * choose which panel that menu shows, and HideEditCheckPointMenu clears them and tells the
 * controller. Level lists for the seven sections load on first use and stay cached until
 * ClearLevelSelector resets their flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapGUI : MonoBehaviour {
	public GUISkin mapGuiSkin;

	public Texture musicTexture;
	public Texture noMusicTexture;
	public Texture soundTexture;
	public Texture noSoundTexture;
	public Texture quitTexture;
	public Texture buildTexture;
	public Texture playTexture;
	public Texture editTexture;
	public Texture mapTexture;
	public Texture mapEditTexture;

	private AudioSource m_musicAudio;
	private Rect m_toolbarRect;
	private Rect m_editButton2Rect;
	private Rect m_editButton3Rect;
	private IList<Rect> m_rects;
	private MapController m_mapController;

	/// <summary>
	/// Starting at float.MinValue makes the first Escape press never count as the second half of a
	/// double press.
	/// </summary>
	private float m_backTime = float.MinValue;
	
	/// <summary>
	/// While true, OnGUI draws the checkpoint menu, and GoToMenu and ShowEditorMap do nothing.
	/// </summary>
	public bool m_isEditCheckPointMenu;
	private string m_checkPointName;
	private string m_levelName;
	private string m_levelTitle;
	
	private Vector2 m_sectionScrollPosition;
	
	/// <summary>
	/// Open or closed state of the seven collapsible sections in the level selector, indexed in
	/// drawing order.
	/// </summary>
	private bool[] m_sections = new bool[7];
	private bool m_isDelete;
	private bool m_isSet;
	private bool m_isInsert;
	private bool m_isAdd;
	private bool m_isLSinitialized;
	private bool m_isLTinitialized;
	private bool m_isLPinitialized;
	private bool m_isSSinitialized;
	private bool m_isSTinitialized;
	private bool m_isSPinitialized;
	private bool m_isSFinitialized;

	private IList<string> m_LSlevels;
	private IList<string> m_LTlevels;
	private IList<string> m_LPlevels;
	private IList<string> m_SSlevels;
	private IList<string> m_STlevels;
	private IList<string> m_SPlevels;
	private IList<string> m_SFlevels;

	private HashSet<string> m_LStutorials;
	private HashSet<string> m_LTtutorials;
	private HashSet<string> m_LPtutorials;
	private HashSet<string> m_SStutorials;
	private HashSet<string> m_STtutorials;
	private HashSet<string> m_SPtutorials;
	private HashSet<string> m_SFtutorials;

	private string m_pwd = string.Empty;
	private bool m_showPwd;
	private string m_code = string.Empty;
	private bool m_showCode;

	/// <summary>
	/// GetComponent must run before Init and before any menu call, because they all go through
	/// m_mapController.
	/// </summary>
	void Start () {
		m_mapController = GetComponent<MapController> ();
		ScreenSettings.instance.Init ();
		InitAudio ();
		Init ();
	}

	/// <summary>
	/// Escape first closes the checkpoint menu; otherwise two presses less than 0.5 s apart quit,
	/// for example at 10.0 s and 10.3 s. Closing the menu resets m_backTime, so the next press only
	/// arms the timer.
	/// </summary>
	private void Update() {
		// Quit
		if (Input.GetKeyUp (KeyCode.Escape)) {
			if (m_isEditCheckPointMenu) {
				HideEditCheckPointMenu ();
				m_backTime = float.MinValue;
			} else if (Time.time - m_backTime < 0.5f) {
				Quit();
			} else {
				m_backTime = Time.time;
			}
		}
	}
	
	void OnGUI() {
		ScreenSettings.instance.SetGuiMatrix ();
		GUI.skin = mapGuiSkin;
		
		DrawEditCheckPointMenu ();
	}

	public void ShowPwd() {
		m_showPwd = true;
		m_showCode = false;
	}

	public void ShowCode() {
		m_showPwd = false;
		m_showCode = true;
	}

	/// <summary>
	/// The field is refocused on every GUI pass, so typing always goes to it. Each change is
	/// compared with two stored passwords: one sets full version and reshows the map, the other
	/// resets the map, and either match clears the field and hides it.
	/// </summary>
	private void DrawPwd() {
		GUILayout.BeginHorizontal ();
		{
			GUI.SetNextControlName("field");
			m_pwd = GUILayout.PasswordField(m_pwd, '*', GUILayout.Width(200f));
			GUI.FocusControl("field");
			if (GUI.changed && m_pwd == Settings.fullVersionPwd) {
				m_pwd = string.Empty;
				m_showPwd = false;
				Settings.isFullVersion = true;
				MenuController.instance.UpdateFPSLabel();
				m_mapController.ResetState();
				m_mapController.OnShowMap();
			}
			if (GUI.changed && m_pwd == Settings.resetMapPwd) {
				m_pwd = string.Empty;
				m_showPwd = false;
				CommonSpace.instance.ResetMap();
				m_mapController.FullUpdateMap();
				m_mapController.ResetState();
			}
			if (GUILayout.Button ("Cancel")) {
				m_pwd = string.Empty;
				m_showPwd = false;
				m_mapController.ResetState();
			}
		}
		GUILayout.EndHorizontal ();
	}

	/// <summary>
	/// A selection grid of 12 cells in 4 columns, drawn with nothing selected (-1), so any click
	/// returns that cell's index. Cell 10 ("C") clears the entry, cell 11 ("X") clears it and
	/// closes the pad, and digits 0–9 are appended. An action runs only when the whole buffer
	/// equals one of two fixed digit sequences: one resets the map, the other sets full version.
	/// </summary>
	private void DrawCode() {
		int selGridInt1 = GUILayout.SelectionGrid(-1, new string[] {"   0", "   1", "   2", "   3",
			"   4", "   5", "   6", "   7","   8", "   9", "   C", "   X"}, 4);
		if (GUI.changed && selGridInt1 >= 0) {
			if (selGridInt1 == 11) {
				m_code = string.Empty;
				m_showCode= false;
				m_mapController.ResetState();
			} else if (selGridInt1 == 10) {
				m_code = string.Empty;
				m_mapController.ResetState();
			} else {
				m_code += selGridInt1.ToString();
				if (m_code == "1414") {
					m_code = string.Empty;
					m_showCode = false;
					CommonSpace.instance.ResetMap();
					m_mapController.FullUpdateMap();
					m_mapController.ResetState();
				} else if (m_code == "314159") {
					m_code = string.Empty;
					m_showCode = false;
					Settings.isFullVersion = true;
					MenuController.instance.UpdateFPSLabel();
					m_mapController.ResetState();
					m_mapController.OnShowMap();
				}
			}
		}
	}

	private void InitAudio() {
		m_musicAudio = GameObject.FindWithTag("AudioMusic").GetComponent<AudioSource>();
	}

	/// <summary>
	/// The toolbar spans the full width along the bottom at 50 units high. The edit column sits at
	/// the top-right, 50 wide, and is 105 high for two buttons or 160 high for three. Only the
	/// taller three-button rect goes into m_rects, so hit testing covers the edit column in either
	/// mode.
	/// </summary>
	private void Init() {
		float w = 50, h = 50, top = 0, right = 0;
		float f = ScreenSettings.height - h;
		m_toolbarRect = new Rect(right, f, ScreenSettings.width - right * 2, h);
		
		w = 50; h = 105;
		m_editButton2Rect = new Rect (ScreenSettings.width - right - w, top, w, h);
		h = 160;
		m_editButton3Rect = new Rect (ScreenSettings.width - right - w, top, w, h);
		
		m_rects = new List<Rect>();
		m_rects.Add (GUItoMouseRect(m_toolbarRect));
		m_rects.Add (GUItoMouseRect(m_editButton3Rect));
	}

	/// <summary>
	/// GUI rects measure y down from the top in virtual screen units, while Input.mousePosition
	/// measures y up from the bottom in pixels, so y is flipped and everything is scaled by factor.
	/// Example: the toolbar at y = height − 50 with height 50 maps to a mouse-space y of 0.
	/// </summary>
	private Rect GUItoMouseRect(Rect r) {
		float factor = ScreenSettings.instance.factor;
		return new Rect (r.x * factor, (ScreenSettings.height - r.y - r.height) * factor, r.width * factor, r.height * factor);
	}

	/// <summary>
	/// True when the pointer lies over the toolbar or edit column, using the rects stored by Init.
	/// </summary>
	public bool IsControlsUnderMouse() {
		foreach (Rect r in m_rects) {
			if (r.Contains(Input.mousePosition)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The level at index 0 becomes m_levelName, and the title adds each further index until
	/// GetLevelFullName returns null. Example: levels A and B give the title "A\n&gt; B". With no
	/// level at index 0, both strings are empty, which makes the menu offer only Delete and Set.
	/// </summary>
	public void ShowEditCheckPointMenu(int cycle, string checkPointName) {
		m_isEditCheckPointMenu = true;
		m_checkPointName = checkPointName;
		m_levelName = m_mapController.model.GetLevelFullName (cycle, checkPointName, 0);
		if (m_levelName == null) {
			m_levelName = string.Empty;
			m_levelTitle = string.Empty;
		} else {
			m_levelTitle = m_levelName;
			for (int i = 0; ; ) {
				string t = m_mapController.model.GetLevelFullName (cycle, checkPointName, ++i);
				if (t != null) {
					m_levelTitle += "\n> " + t;
				} else {
					break;
				}
			}
		}
	}

	/// <summary>
	/// Clears every mode flag, so the next opening starts on the main menu panel, not on a
	/// sub-panel.
	/// </summary>
	public void HideEditCheckPointMenu() {
		m_isEditCheckPointMenu = false;
		m_checkPointName = string.Empty;
		m_levelName = string.Empty;
		m_levelTitle = string.Empty;
		m_isSet = false;
		m_isInsert = false;
		m_isDelete = false;
		m_isAdd = false;
		m_mapController.ExitCheckPointMenu ();
	}

	/// <summary>
	/// Clearing these flags makes DrawLevelSelector rebuild each section's list from its
	/// BoardDataFile the next time that section is opened.
	/// </summary>
	public void ClearLevelSelector() {
		m_isLSinitialized = false;
		m_isLTinitialized = false;
		m_isLPinitialized = false;
		m_isSSinitialized = false;
		m_isSTinitialized = false;
		m_isSPinitialized = false;
		m_isSFinitialized = false;
	}

	private void UpdateCheckPoints() {
		m_mapController.FullUpdateMap ();
	}

	/// <summary>
	/// The third button switches the controller between play and build while in editor mode; its
	/// texture shows the current state.
	/// </summary>
	private void DrawEditButtons() {
		bool isEditorMode = m_mapController.isEditorMode;
		GUILayout.BeginArea (isEditorMode ? m_editButton3Rect : m_editButton2Rect, mapGuiSkin.box);
		{
			GUILayout.BeginVertical ();
			{
				if (GUILayout.Button (editTexture)) {
					ClearLevelSelector();
					GoToMenu ();
				}
				if (GUILayout.Button (isEditorMode ? mapEditTexture : mapTexture)) {
					ShowEditorMap (!isEditorMode);
				}
				if (isEditorMode) {
					if (GUILayout.Button (m_mapController.isEditorPlayMode ? playTexture : buildTexture)) {
						m_mapController.isEditorPlayMode = !m_mapController.isEditorPlayMode;
					}
				}
			}
			GUILayout.EndVertical ();
		}
		GUILayout.EndArea ();
	}

	/// <summary>
	/// Each toggle also writes its new state to Backup.instance. The music button checks isPlaying,
	/// so its icon follows the audio source itself.
	/// </summary>
	private void DrawToolbar() {
		GUILayout.BeginArea (m_toolbarRect, mapGuiSkin.box);
		{
			GUILayout.BeginHorizontal ();
			{
				if (m_musicAudio.isPlaying) {
					if (GUILayout.Button (musicTexture)) {
						m_musicAudio.Pause ();
						Backup.instance.music = false;
					}
				} else {
					if (GUILayout.Button (noMusicTexture)) {
						m_musicAudio.Play ();
						Backup.instance.music = true;
					}
				}
				if (CommonSpace.instance.isSoundMuted) {
					if (GUILayout.Button (noSoundTexture)) {
						CommonSpace.instance.isSoundMuted = false;
						Backup.instance.sound = true;
					}
				} else {
					if (GUILayout.Button (soundTexture)) {
						CommonSpace.instance.isSoundMuted = true;
						Backup.instance.sound = false;
					}
				}
				
				GUILayout.FlexibleSpace ();
				if (GUILayout.Button (quitTexture)) {
					Quit ();
				}
			}
			GUILayout.EndHorizontal ();
		}
		GUILayout.EndArea ();
	}

	private void GoToMenu() {
		if (m_isEditCheckPointMenu) return;
		MenuController.instance.ShowMainMenu ();
	}

	private void ShowEditorMap(bool isEditorMode) {
		if (m_isEditCheckPointMenu) return;
		m_mapController.UpdateMode (isEditorMode);
	}

	private void Quit() {
		MenuController.instance.Quit ();
	}

	/// <summary>
	/// The selector is checked before the delete confirmation, so a set, insert or add flag takes
	/// priority over m_isDelete.
	/// </summary>
	private void DrawEditCheckPointMenu() {
		if (!m_isEditCheckPointMenu)
			return;
		
		if (m_isSet || m_isInsert || m_isAdd) {
			DrawLevelSelector();
			return;
		}if (m_isDelete) {
			DrawConfirmation();
			return;
		}
		
		// The panel is at least 300 wide and widens to fit the level name on one line. Its height
		// is 9 rows of 50 (450) when there is a level and 5 rows (250) when the checkpoint is
		// empty.
		float w = 300, h;
		if (m_levelTitle.Length > 0) {
			float maxWidth, minWidth;		
			GUI.skin.label.CalcMinMaxWidth(new GUIContent(m_levelName), out minWidth, out maxWidth);
			w = Mathf.Max(w, maxWidth);
		}
		
		float b = 50;
		h = b *  (m_levelTitle.Length > 0 ? 9 : 5);
		
		GUILayout.BeginArea (new Rect ((ScreenSettings.width - w) * 0.5f, (ScreenSettings.height - h) * 0.5f, w, h), GUI.skin.box);
		GUILayout.Label (m_checkPointName + ":");
		GUILayout.Label (m_levelTitle);
		if (m_levelName.Length > 0) {
			if (GUILayout.Button ("Play")) {
				// The level number is looked up from the checkpoint's cycle. The menu closes only
				// when Play reports success, so a failed start leaves it open.
				if (m_mapController.Play(CommonSpace.instance.mapModel.GetLevelNum(m_mapController.GetCheckPointCycle(m_checkPointName), m_checkPointName, true))) {
					ClearLevelSelector();
					HideEditCheckPointMenu();
				}
			}
			if (GUILayout.Button ("Delete")) {
				m_isDelete = true;
			}
			if (GUILayout.Button ("Replace")) {
				m_isSet = true;
			}
			if (GUILayout.Button ("Insert")) {
				m_isInsert = true;
			}
			if (GUILayout.Button ("Add Subst")) {
				m_isAdd = true;
			}
		} else {
			if (GUILayout.Button ("Delete")) {
				m_isDelete = true;
			}
			if (GUILayout.Button ("Set")) {
				m_isSet = true;
			}
		}
		if (GUILayout.Button ("Cancel")) {
			HideEditCheckPointMenu ();
		}
		GUILayout.EndArea ();
	}

	/// <summary>
	/// OK deletes the level named in the menu, rebuilds the map, then closes the whole menu. Cancel
	/// clears only m_isDelete, which returns to the checkpoint menu.
	/// </summary>
	private void DrawConfirmation() {
		float w = 300, h = 200;
		float bw = 120;
		
		GUILayout.BeginArea (new Rect ((ScreenSettings.width - w) * 0.5f, (ScreenSettings.height - h) * 0.5f, w, h), GUI.skin.box);
		GUILayout.FlexibleSpace ();
		GUILayout.Label ("Delete " + m_levelName + "?");
		GUILayout.FlexibleSpace ();
		GUILayout.BeginHorizontal ();
		{
			if (GUILayout.Button ("OK", GUILayout.Width (bw))) {
				m_mapController.model.Delete (m_levelName);
				m_isDelete = false;
				UpdateCheckPoints ();
				HideEditCheckPointMenu ();
			}
			GUILayout.FlexibleSpace ();
			if (GUILayout.Button ("Cancel", GUILayout.Width (bw))) {
				m_isDelete = false;
			}
		}
		GUILayout.EndHorizontal ();
		
		GUILayout.EndArea ();
	}
	
	/// <summary>
	/// The header shows "SET: " or "INSERT: ", and nothing in add mode. Each open section loads its
	/// level names and tutorial set once, then lists them.
	/// </summary>
	private void DrawLevelSelector() {
		float w = 400, h = 650;
		
		GUILayout.BeginArea (new Rect ((ScreenSettings.width - w) * 0.5f, (ScreenSettings.height - h) * 0.5f, w, h), GUI.skin.box);
		GUILayout.Label ((m_isSet ? "SET: " : (m_isInsert ? "INSERT: " : string.Empty)) + m_checkPointName + ": " + m_levelName);
		
		m_sectionScrollPosition = GUILayout.BeginScrollView (m_sectionScrollPosition);
		
		m_sections[0] = GUILayout.Toggle (m_sections[0], "Lines Survival");
		if (m_sections[0]) {
			if (!m_isLSinitialized) {
				BoardDataFile f = new BoardDataFile(GameType.Lines, GameKind.Survival);
				m_LSlevels = f.GetSavedLevelFullNames();
				m_LStutorials = f.GetSavedTutorialFullNamesSet();
				m_isLSinitialized = true;
			}
			DrawSectionList (m_LSlevels, m_LStutorials);
			// A click in the list can close the menu, so the scroll view and area are ended here
			// before returning, which keeps the Begin/End calls balanced for the rest of this
			// pass.
			if (GUI.changed) {
				GUILayout.EndScrollView ();
				GUILayout.EndArea ();
				return;
			}
		}
		
		m_sections[1] = GUILayout.Toggle (m_sections[1], "Lines Terminator");
		if (m_sections[1]) {
			if (!m_isLTinitialized) {
				BoardDataFile f = new BoardDataFile(GameType.Lines, GameKind.Terminator);
				m_LTlevels = f.GetSavedLevelFullNames();
				m_LTtutorials = f.GetSavedTutorialFullNamesSet();
				m_isLTinitialized = true;
			}
			DrawSectionList (m_LTlevels, m_LTtutorials);
			if (GUI.changed) {
				GUILayout.EndScrollView ();
				GUILayout.EndArea ();
				return;
			}
		}
		
		m_sections[2] = GUILayout.Toggle (m_sections[2], "Lines Plates");
		if (m_sections[2]) {
			if (!m_isLPinitialized) {
				BoardDataFile f = new BoardDataFile(GameType.Lines, GameKind.Plates);
				m_LPlevels = f.GetSavedLevelFullNames();
				m_LPtutorials = f.GetSavedTutorialFullNamesSet();
				m_isLPinitialized = true;
			}
			DrawSectionList (m_LPlevels, m_LPtutorials);
			if (GUI.changed) {
				GUILayout.EndScrollView ();
				GUILayout.EndArea ();
				return;
			}
		}
		
		m_sections[3] = GUILayout.Toggle (m_sections[3], "Shapes Survival");
		if (m_sections[3]) {
			if (!m_isSSinitialized) {
				BoardDataFile f = new BoardDataFile(GameType.Shapes, GameKind.Survival);
				m_SSlevels = f.GetSavedLevelFullNames();
				m_SStutorials = f.GetSavedTutorialFullNamesSet();
				m_isSSinitialized = true;
			}
			DrawSectionList (m_SSlevels, m_SStutorials);
			if (GUI.changed) {
				GUILayout.EndScrollView ();
				GUILayout.EndArea ();
				return;
			}
		}
		
		m_sections[4] = GUILayout.Toggle (m_sections[4], "Shapes Terminator");
		if (m_sections[4]) {
			if (!m_isSTinitialized) {
				BoardDataFile f = new BoardDataFile(GameType.Shapes, GameKind.Terminator);
				m_STlevels = f.GetSavedLevelFullNames();
				m_STtutorials = f.GetSavedTutorialFullNamesSet();
				m_isSTinitialized = true;
			}
			DrawSectionList (m_STlevels, m_STtutorials);
			if (GUI.changed) {
				GUILayout.EndScrollView ();
				GUILayout.EndArea ();
				return;
			}
		}
		
		m_sections[5] = GUILayout.Toggle (m_sections[5], "Shapes Plates");
		if (m_sections[5]) {
			if (!m_isSPinitialized) {
				BoardDataFile f = new BoardDataFile(GameType.Shapes, GameKind.Plates);
				m_SPlevels = f.GetSavedLevelFullNames();
				m_SPtutorials = f.GetSavedTutorialFullNamesSet();
				m_isSPinitialized = true;
			}
			DrawSectionList (m_SPlevels, m_SPtutorials);
			if (GUI.changed) {
				GUILayout.EndScrollView ();
				GUILayout.EndArea ();
				return;
			}
		}
		
		m_sections[6] = GUILayout.Toggle (m_sections[6], "Shapes Figures");
		if (m_sections[6]) {
			if (!m_isSFinitialized) {
				BoardDataFile f = new BoardDataFile(GameType.Shapes, GameKind.Figures);
				m_SFlevels = f.GetSavedLevelFullNames();
				m_SFtutorials = f.GetSavedTutorialFullNamesSet();
				m_isSFinitialized = true;
			}
			DrawSectionList (m_SFlevels, m_SFtutorials);
			if (GUI.changed) {
				GUILayout.EndScrollView ();
				GUILayout.EndArea ();
				return;
			}
		}

		GUILayout.EndScrollView ();
		GUILayout.Space (10);
		GUILayout.Label ("~ - already on map; <T> - Tutorial");		
		// Cancel clears only the selector flags; m_isEditCheckPointMenu stays true, so the
		// checkpoint menu reappears.
		if (GUILayout.Button ("Cancel")) {
			m_isSet = false;
			m_isInsert = false;
			m_isAdd = false;
		}
		
		GUILayout.EndArea ();
	}
	
	/// <summary>
	/// A null list means the section has not been loaded, and nothing is drawn. Each button is
	/// prefixed with "~ " when the level is already in the play list and "&lt;T&gt; " when it is a
	/// tutorial. Example: a level X that is both shows "~ &lt;T&gt; X".
	/// </summary>
	private void DrawSectionList(IList<string> lst, HashSet<string> tutorNames) {
		if (lst == null)
			return;
		
		MapModel model = m_mapController.model;
		// The skin's button alignment is shared, so it is restored to centre on both ways out of
		// this method.
		GUI.skin.button.alignment = TextAnchor.MiddleLeft;	// have to set alignment here
		foreach (string t in lst) {
			string tutorialText = tutorNames.Contains(t) ? "<T> " : string.Empty;
			string onMapText = model.IsLevelInPlayList(t) ? "~ " : string.Empty;
			if (GUILayout.Button (onMapText + tutorialText + t)) {
				if (SetOrInsert(t)) {		
					m_isSet = false;
					m_isInsert = false;
					UpdateCheckPoints();
					HideEditCheckPointMenu();
					GUI.skin.button.alignment = TextAnchor.MiddleCenter;
					return;
				}
			}
		}
		GUI.skin.button.alignment = TextAnchor.MiddleCenter;
	}
	
	/// <summary>
	/// The mode is chosen in the order set, insert, add. The flags are cleared only when the model
	/// reports success, so after a failed change the selector stays open for another choice.
	/// </summary>
	private bool SetOrInsert(string newLevelName) {
		bool result = false;
		if (m_isSet) {
			result = m_mapController.model.Set (m_levelName, newLevelName);
		} else if (m_isInsert) {
			result = m_mapController.model.Insert (m_levelName, newLevelName);
		} else if (m_isAdd) {
			result = m_mapController.model.Add (m_levelName, newLevelName);
		}
		if (result) {
			m_isSet = false;
			m_isInsert = false;
			m_isAdd = false;
		}
		return result;
	}
}
