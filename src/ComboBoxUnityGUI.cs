using UnityEngine;

/// <summary>
/// IMGUI drop-down list: a button that shows the picked item; pressing it opens the items under it, and pressing an
/// item picks it and closes the list. One list is open at a time.
/// </summary>
public class ComboBoxUnityGUI
{
	static ComboBoxUnityGUI s_open;

	GUIContent m_buttonContent;
	GUIContent[] m_list;
	string m_buttonStyle;
	string m_boxStyle;
	GUIStyle m_listStyle;
	int m_selectedItemIndex;

	public ComboBoxUnityGUI(GUIContent buttonContent, GUIContent[] list, string buttonStyle, string boxStyle, GUIStyle listStyle)
	{
		m_buttonContent = buttonContent;
		m_list = list;
		m_buttonStyle = buttonStyle;
		m_boxStyle = boxStyle;
		m_listStyle = listStyle;
	}

	public int SelectedItemIndex
	{
		get
		{
			return m_selectedItemIndex;
		}
		set
		{
			m_selectedItemIndex = value;
			m_buttonContent = m_list[value];
		}
	}

	/// <summary>
	/// Draws the button and, while open, the list one button-height per item below it; returns the picked index.
	/// </summary>
	public int Show(Rect rect)
	{
		if (GUI.Button(rect, m_buttonContent, m_buttonStyle))
		{
			s_open = s_open == this ? null : this;
		}

		if (s_open == this)
		{
			Rect listRect = new Rect(rect.x, rect.y + rect.height, rect.width, rect.height * m_list.Length);
			GUI.Box(listRect, string.Empty, m_boxStyle);

			Rect itemRect = new Rect(rect.x, listRect.y, rect.width, rect.height);
			for (int i = 0; i < m_list.Length; i++)
			{
				if (GUI.Button(itemRect, m_list[i], m_listStyle))
				{
					SelectedItemIndex = i;
					s_open = null;
				}
				itemRect.y += itemRect.height;
			}
		}

		return m_selectedItemIndex;
	}
}
