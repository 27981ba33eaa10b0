// The host's hands on the Daikon Forge GUI (DFGUI) stand-in: click, type and check DF controls by path under "UI Root", and print the visible ones.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Works the DF controls as a player would. A PATH is relative to the "UI Root" object: its first name is a top
/// control, each next name is found under the one before (direct children first, then deeper), e.g.
/// "MapMenu/ButtonPlay". The last name of a listbox path may be an item's text or index
/// ("LevelsMenu/ListboxMainLevels/3"). "Name#N" is the N-th (from 1) direct child of that name, in z-order, as the
/// booster tiles "Game/PanelInventory/ScrollPanelInventory/InventoryItem#2". Taps outside the modal dialog, on hidden or disabled controls are refused with
/// a message, as the screen would refuse them.
/// </summary>
public static class DFHost
{
	/// <summary>A tap on the control: MouseDown, MouseUp, Click and the by-name OnClick (a checkbox toggles).</summary>
	public static bool Click(string path)
	{
		string item;
		dfControl control = Reach("click", path, out item);
		if (control == null)
		{
			return false;
		}
		if (item == null)
		{
			control.Tap();
			return true;
		}
		dfListbox listbox = (dfListbox)control;
		int index = Array.IndexOf(listbox.Items, item);
		if (index < 0 && (!int.TryParse(item, NumberStyles.None, CultureInfo.InvariantCulture, out index) || index >= listbox.Items.Length))
		{
			Engine.log.WriteLine("click: " + path + ": the list has no item " + item);
			return false;
		}
		listbox.TapItem(index);
		return true;
	}

	/// <summary>Focuses a text box and sets its text, raising TextChanged and the by-name OnTextChanged.</summary>
	public static bool Type(string path, string text)
	{
		dfTextbox textbox = Reach("type", path) as dfTextbox;
		if (textbox == null)
		{
			return false;
		}
		textbox.Focus();
		textbox.Text = text;
		return true;
	}

	/// <summary>Taps a checkbox if it is not already in the wanted state.</summary>
	public static bool Check(string path, bool on)
	{
		dfCheckbox checkbox = Reach("check", path) as dfCheckbox;
		if (checkbox == null)
		{
			return false;
		}
		if (checkbox.IsChecked == on)
		{
			Engine.log.WriteLine("check: " + path + " is already " + (on ? "on" : "off"));
			return true;
		}
		checkbox.Tap();
		return true;
	}

	/// <summary>Every visible control under "UI Root", indented by depth, with its type, name and state.</summary>
	public static void Describe(TextWriter w)
	{
		dfGUIManager manager = Manager();
		if (manager == null)
		{
			w.WriteLine("(no DF GUI: no \"UI Root\" with a dfGUIManager)");
			return;
		}
		foreach (dfControl c in manager.Controls)
		{
			Describe(w, c, 0);
		}
	}

	private static void Describe(TextWriter w, dfControl c, int depth)
	{
		if (!c.IsVisibleSelf)
		{
			return;
		}
		string indent = new string(' ', 2 * depth);
		string line = indent + c.name + " (" + c.GetType().Name + ")";
		if (c is dfLabel) line += " " + Quote(((dfLabel)c).Text);
		if (c is dfButton) line += " " + Quote(((dfButton)c).Text);
		if (c is dfTextbox) line += " " + Quote(((dfTextbox)c).Text);
		if (c is dfCheckbox) line += ((dfCheckbox)c).IsChecked ? " [x]" : " [ ]";
		if (c is dfSprite && ((dfSprite)c).SpriteName.Length > 0) line += " sprite=" + ((dfSprite)c).SpriteName;
		if (c is dfProgressBar) line += string.Format(CultureInfo.InvariantCulture, " {0:0.##}/{1:0.##}", ((dfProgressBar)c).Value, ((dfProgressBar)c).MaxValue);
		if (c.EffectiveOpacity < 1f) line += string.Format(CultureInfo.InvariantCulture, " opacity={0:0.##}", c.EffectiveOpacity);
		if (!c.IsEnabled) line += " [disabled]";
		if (c == dfGUIManager.GetModalControl()) line += " [modal]";
		w.WriteLine(line);
		dfListbox listbox = c as dfListbox;
		if (listbox != null)
		{
			for (int i = 0; i < listbox.Items.Length; i++)
			{
				w.WriteLine(indent + (i == listbox.SelectedIndex ? "  > " : "    ") + i + " " + Quote(listbox.Items[i]));
			}
		}
		foreach (dfControl child in c.Controls)
		{
			Describe(w, child, depth + 1);
		}
	}

	private static string Quote(string text)
	{
		return "\"" + text.Replace("\n", "\\n") + "\"";
	}

	private static dfGUIManager Manager()
	{
		GameObject root = GameObject.Find("UI Root");
		return root == null ? null : root.GetComponent<dfGUIManager>();
	}

	private static dfControl Reach(string command, string path)
	{
		string item;
		dfControl c = Reach(command, path, out item);
		if (c != null && item != null)
		{
			Engine.log.WriteLine(command + ": " + path + " not found");
			return null;
		}
		return c;
	}

	/// <summary>The n-th (from 1) direct child of that name, or null.</summary>
	private static dfControl Nth(dfControl parent, string name, int n)
	{
		foreach (dfControl child in parent.Controls)
		{
			if (child.name == name && --n == 0) return child;
		}
		return null;
	}

	/// <summary>The control at the path if a player could tap it now; item is the last name when it names a listbox item.</summary>
	private static dfControl Reach(string command, string path, out string item)
	{
		item = null;
		dfGUIManager manager = Manager();
		if (manager == null)
		{
			Engine.log.WriteLine(command + ": no \"UI Root\" with a dfGUIManager");
			return null;
		}
		string[] names = path.Trim('/').Split('/');
		dfControl c = null;
		foreach (dfControl top in manager.Controls)
		{
			if (top.name == names[0])
			{
				c = top;
				break;
			}
		}
		for (int i = 1; i < names.Length && c != null; i++)
		{
			int hash = names[i].LastIndexOf('#');
			dfControl next = hash > 0 ? Nth(c, names[i].Substring(0, hash), int.Parse(names[i].Substring(hash + 1), CultureInfo.InvariantCulture)) : c.Find(names[i]);
			if (next == null && i == names.Length - 1 && c is dfListbox)
			{
				item = names[i];
				break;
			}
			c = next;
		}
		if (c == null)
		{
			Engine.log.WriteLine(command + ": " + path + " not found");
			return null;
		}
		dfControl modal = dfGUIManager.GetModalControl();
		string refusal = !c.IsVisible ? " is not visible"
			: !c.IsEnabled ? " is disabled"
			: modal != null && !modal.Contains(c) ? " is outside the modal dialog " + modal.name
			: null;
		if (refusal != null)
		{
			Engine.log.WriteLine(command + ": " + path + refusal);
			return null;
		}
		return c;
	}
}
