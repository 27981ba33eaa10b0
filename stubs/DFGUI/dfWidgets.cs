// Stand-in for Daikon Forge GUI (DFGUI), not the library itself: the leaf controls (label, button, sprites, checkbox, textbox, listbox, progress bar) with the state and events the callers in src use.
using System;
using UnityEngine;

public class dfLabel : dfControl
{
	[SerializeField] private string m_text = "";

	public string Text
	{
		get { return m_text; }
		set { m_text = value ?? ""; }
	}
}

public class dfButton : dfControl
{
	[SerializeField] private string m_text = "";

	public string Text
	{
		get { return m_text; }
		set { m_text = value ?? ""; }
	}
}

public enum dfSpriteFlip
{
	None,
	FlipHorizontal,
	FlipVertical
}

/// <summary>An image from the atlas, by sprite name.</summary>
public class dfSprite : dfControl
{
	[SerializeField] private string m_spriteName = "";
	[SerializeField] private dfSpriteFlip m_flip;

	public string SpriteName
	{
		get { return m_spriteName; }
		set { m_spriteName = value ?? ""; }
	}

	public dfSpriteFlip Flip
	{
		get { return m_flip; }
		set { m_flip = value; }
	}
}

/// <summary>A picture loaded from a URL (nothing is fetched here).</summary>
public class dfWebSprite : dfControl
{
	[SerializeField] private string m_url = "";

	public string URL
	{
		get { return m_url; }
		set { m_url = value ?? ""; }
	}
}

/// <summary>A dark sprite with a clear highlight window, in GUI pixels from its top-left corner.</summary>
public class dfHSprite : dfControl
{
	[SerializeField] private Vector2 m_highlightPosition;
	[SerializeField] private Vector2 m_highlightSize;

	public Vector2 HighlightPosition
	{
		get { return m_highlightPosition; }
		set { m_highlightPosition = value; }
	}

	public Vector2 HighlightSize
	{
		get { return m_highlightSize; }
		set { m_highlightSize = value; }
	}
}

/// <summary>A tap toggles it; every change raises CheckChanged and the by-name OnCheckChanged(control, value) up the tree.</summary>
public class dfCheckbox : dfControl
{
	[SerializeField] private bool m_isChecked;

	public event PropertyChangedEventHandler<bool> CheckChanged;

	public bool IsChecked
	{
		get { return m_isChecked; }
		set
		{
			if (m_isChecked == value)
			{
				return;
			}
			m_isChecked = value;
			if (CheckChanged != null)
			{
				CheckChanged(this, value);
			}
			Signal(this, "OnCheckChanged", value);
		}
	}

	internal override void Tapped()
	{
		IsChecked = !m_isChecked;
	}
}

/// <summary>Every change of Text (typed or set by code) raises TextChanged and the by-name OnTextChanged(control, text) up the tree.</summary>
public class dfTextbox : dfControl
{
	[SerializeField] private string m_text = "";

	public event PropertyChangedEventHandler<string> TextChanged;

	public string Text
	{
		get { return m_text; }
		set
		{
			value = value ?? "";
			if (m_text == value)
			{
				return;
			}
			m_text = value;
			if (TextChanged != null)
			{
				TextChanged(this, value);
			}
			Signal(this, "OnTextChanged", value);
		}
	}
}

/// <summary>A list of text items with one selected (-1 = none); a tap on an item selects it and raises ItemClicked.</summary>
public class dfListbox : dfControl
{
	[SerializeField] private string[] m_items = new string[0];
	[SerializeField] private int m_selectedIndex = -1;
	[SerializeField] private dfScrollbar m_scrollbar;

	public event PropertyChangedEventHandler<int> ItemClicked;

	public string[] Items
	{
		get { return m_items; }
		set
		{
			m_items = value ?? new string[0];
			SelectedIndex = m_selectedIndex;
		}
	}

	public int SelectedIndex
	{
		get { return m_selectedIndex; }
		set { m_selectedIndex = value >= 0 && value < m_items.Length ? value : -1; }
	}

	/// <summary>Scrolls the list to show the item; nothing is drawn here, so there is no list scroll to keep.</summary>
	public void EnsureVisible(int index)
	{
	}

	/// <summary>The scrollbar given, else the first scrollbar among the list's children.</summary>
	public dfScrollbar Scrollbar
	{
		get
		{
			if (m_scrollbar == null)
			{
				foreach (dfControl c in Controls)
				{
					if (c is dfScrollbar)
					{
						m_scrollbar = (dfScrollbar)c;
						break;
					}
				}
			}
			return m_scrollbar;
		}
		internal set { m_scrollbar = value; }
	}

	/// <summary>A tap on an item: it is selected and focused, the tap's events run, then ItemClicked.</summary>
	internal void TapItem(int index)
	{
		SelectedIndex = index;
		Focus();
		Tap();
		if (ItemClicked != null)
		{
			ItemClicked(this, index);
		}
	}
}

public class dfProgressBar : dfControl
{
	[SerializeField] private float m_value;
	[SerializeField] private float m_maxValue = 1f;

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp(value, 0f, m_maxValue); }
	}

	public float MaxValue
	{
		get { return m_maxValue; }
		set { m_maxValue = value; }
	}
}
