// Stand-in for the Unity engine (UnityEngine), not the engine itself: IMGUI (GUI, GUILayout, GUISkin, GUIStyle, GUIContent, Event), recording what each OnGUI pass draws.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Nothing is drawn: each frame's OnGUI pass records its items (GUI.LastPass) and the host can press a button,
	/// toggle or grid entry by its text, or fill text field N (counted in drawing order), for the next pass.
	/// </summary>
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		private static GUISkin s_skin;
		private static List<string> s_items = new List<string>();
		private static List<string> s_lastItems = new List<string>();
		private static string s_press;
		private static bool s_pressHit;
		private static readonly Dictionary<int, string> s_fieldTexts = new Dictionary<int, string>();
		private static int s_fieldIndex;

		public static GUISkin skin
		{
			get { if (s_skin == null) s_skin = new GUISkin(); return s_skin; }
			set { s_skin = value; }
		}
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static bool changed { get; set; }

		// ---- the host's side ----

		/// <summary>The items the last OnGUI pass drew, one line each.</summary>
		internal static List<string> LastPass { get { return s_lastItems; } }
		/// <summary>The next pass's button, toggle or grid entry with this text acts as clicked.</summary>
		internal static void Press(string text) { s_press = text; s_pressHit = false; }
		/// <summary>The next pass's text field number index returns this text.</summary>
		internal static void SetField(int index, string text) { s_fieldTexts[index] = text; }
		internal static bool PressHit { get { return s_pressHit; } }

		internal static void BeginPass()
		{
			s_items = new List<string>();
			s_fieldIndex = 0;
			changed = false;
		}

		internal static void EndPass()
		{
			s_lastItems = s_items;
			s_press = null;
			s_fieldTexts.Clear();
		}

		internal static void ResetRecording()
		{
			s_items = new List<string>();
			s_lastItems = new List<string>();
			s_press = null;
			s_fieldTexts.Clear();
		}

		private static bool Pressed(string text)
		{
			// A press is used up by the first control drawn this pass whose trimmed text equals
			// it, so two buttons both labelled "OK" give true only to the earlier one; Unity
			// instead answers to mouse events.
			if (s_press == null || s_pressHit || text == null || text.Trim() != s_press.Trim()) return false;
			s_pressHit = true;
			return true;
		}

		internal static string Text(Texture image) { return image == null ? "" : "[" + image.name + "]"; }

		// ---- the controls ----

		internal static void DoLabel(string text) { s_items.Add("label \"" + text + "\""); }

		internal static bool DoButton(string text)
		{
			s_items.Add("button \"" + text + "\"");
			return Pressed(text);
		}

		internal static bool DoToggle(bool value, string text)
		{
			s_items.Add("toggle \"" + text + "\" " + (value ? "on" : "off"));
			if (!Pressed(text)) return value;
			changed = true;
			return !value;
		}

		internal static string DoTextField(string text)
		{
			int index = s_fieldIndex++;
			s_items.Add("textfield " + index + " \"" + text + "\"");
			string typed;
			if (!s_fieldTexts.TryGetValue(index, out typed) || typed == text) return text;
			changed = true;
			return typed;
		}

		internal static int DoSelectionGrid(int selected, string[] texts)
		{
			s_items.Add("grid " + selected + " [\"" + string.Join("\", \"", texts) + "\"]");
			for (int i = 0; i < texts.Length; i++)
			{
				if (!Pressed(texts[i])) continue;
				if (i != selected) changed = true;
				return i;
			}
			return selected;
		}

		internal static string[] Texts(Texture[] images)
		{
			return Array.ConvertAll(images, Text);
		}

		public static void Label(Rect position, string text) { DoLabel(text); }
		public static void Label(Rect position, string text, GUIStyle style) { DoLabel(text); }
		/// <summary>
		/// A box is recorded as a label item, so the host sees no difference between the two; Unity
		/// draws a framed box.
		/// </summary>
		public static void Box(Rect position, string text) { DoLabel(text); }
		public static void Box(Rect position, string text, GUIStyle style) { DoLabel(text); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return DoButton(content.text); }
		public static bool Button(Rect position, string text) { return DoButton(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return DoButton(text); }
		public static bool Button(Rect position, Texture image) { return DoButton(Text(image)); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return DoButton(Text(image)); }
		public static bool Toggle(Rect position, bool value, string text) { return DoToggle(value, text); }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return DoToggle(value, text); }
		public static string TextField(Rect position, string text) { return DoTextField(text); }
		public static string TextField(Rect position, string text, GUIStyle style) { return DoTextField(text); }
		public static int SelectionGrid(Rect position, int selected, Texture[] images, int xCount) { return DoSelectionGrid(selected, Texts(images)); }
		public static int SelectionGrid(Rect position, int selected, Texture[] images, int xCount, GUIStyle style) { return DoSelectionGrid(selected, Texts(images)); }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }
		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) { }

		/// <summary>Records the window's title and draws its contents in place.</summary>
		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text)
		{
			s_items.Add("window \"" + text + "\"");
			func(id);
			return clientRect;
		}
		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			return ModalWindow(id, clientRect, func, text);
		}
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	/// <summary>Automatic layout: the same controls as GUI; the layout groups only nest (nothing is placed).</summary>
	public static class GUILayout
	{
		private static readonly GUILayoutOption s_option = new GUILayoutOption();

		/// <summary>
		/// The width is ignored and every call gives the same shared option; in Unity each option
		/// holds its value and sizes the control.
		/// </summary>
		public static GUILayoutOption Width(float width) { return s_option; }
		public static GUILayoutOption MinWidth(float minWidth) { return s_option; }
		public static GUILayoutOption MaxHeight(float maxHeight) { return s_option; }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.DoLabel(text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.DoLabel(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.DoButton(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(text); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return GUI.DoButton(GUI.Text(image)); }
		public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(GUI.Text(image)); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.DoToggle(value, text); }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoToggle(value, text); }
		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.DoTextField(text); }
		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return GUI.DoTextField(password); }
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return GUI.DoSelectionGrid(selected, texts); }
		public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoSelectionGrid(selected, texts); }
		public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, params GUILayoutOption[] options)
		{
			return GUI.DoSelectionGrid(selected, Array.ConvertAll(contents, c => c.text));
		}

		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState onHover = new GUIStyleState();
		public RectOffset padding = new RectOffset();
		public TextAnchor alignment;
		public int fontSize;
		public FontStyle fontStyle;

		public GUIStyle() { }

		/// <summary>A style named by a string is the current skin's style of that name.</summary>
		public static implicit operator GUIStyle(string styleName)
		{
			GUISkin skin = GUI.skin;
			// Any other name, including one the skin lacks, gives the label style here; Unity
			// looks the name up in the skin and warns when it is missing.
			switch (styleName)
			{
				case "button": return skin.button;
				case "box": return skin.box;
				default: return skin.label;
			}
		}
		public GUIStyle(GUIStyle other)
		{
			// The copy shares the normal, hover and onHover states with other, so changing a text
			// colour on one changes both; in Unity the copy has its own states.
			normal = other.normal;
			hover = other.hover;
			onHover = other.onHover;
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			alignment = other.alignment;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
		}

		/// <summary>Measured as a fixed-width font: 7 px a character at the default size.</summary>
		public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
		{
			int longest = 0;
			foreach (string line in (content.text ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
			maxWidth = longest * (fontSize > 0 ? fontSize * 0.55f : 7f) + padding.horizontal;
			minWidth = maxWidth;
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle();
		public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter };
		public GUIStyle box = new GUIStyle { alignment = TextAnchor.UpperCenter };
	}

	public class Event
	{
		private static readonly Event s_current = new Event();

		public static Event current { get { return s_current; } }
		/// <summary>
		/// Use does nothing here; in Unity it marks the event as used so later controls ignore it.
		/// </summary>
		public void Use() { }
	}
}
