// Stand-in for Daikon Forge GUI (DFGUI), not the library itself: dfPanel, dfScrollPanel and dfScrollbar (flow layout and horizontal scrolling), written from the callers in src.
using System;
using UnityEngine;

/// <summary>A container; with AutoLayout on it flows its shown children left to right in Controls order.</summary>
public class dfPanel : dfControl
{
	[SerializeField] private bool m_autoLayout;

	internal bool AutoLayout
	{
		set { m_autoLayout = value; PerformLayout(); }
	}

	internal override void Layout()
	{
		if (m_autoLayout)
		{
			Flow(new RectOffset(), Vector2.zero);
		}
	}
}

/// <summary>
/// A panel whose children scroll sideways: the scroll offset is taken off every child's place. With AutoLayout on it
/// flows its shown children left to right with FlowPadding around each.
/// </summary>
public class dfScrollPanel : dfControl
{
	[SerializeField] private bool m_autoLayout;
	[SerializeField] private RectOffset m_flowPadding = new RectOffset();
	[SerializeField] private dfScrollbar m_horzScrollbar;
	[NonSerialized] private Vector2 m_scrollPosition;

	public event PropertyChangedEventHandler<Vector2> ScrollPositionChanged;

	internal bool AutoLayout
	{
		set { m_autoLayout = value; PerformLayout(); }
	}

	public RectOffset FlowPadding
	{
		get { return m_flowPadding; }
		set { m_flowPadding = value; PerformLayout(); }
	}

	/// <summary>The scrollbar given, else the first scrollbar beside the panel; its ScrollSize is the panel's width.</summary>
	public dfScrollbar HorzScrollbar
	{
		get
		{
			if (m_horzScrollbar == null && Parent != null)
			{
				foreach (dfControl c in Parent.Controls)
				{
					if (c is dfScrollbar)
					{
						m_horzScrollbar = (dfScrollbar)c;
						break;
					}
				}
			}
			if (m_horzScrollbar != null)
			{
				m_horzScrollbar.m_view = this;
			}
			return m_horzScrollbar;
		}
		internal set { m_horzScrollbar = value; }
	}

	internal Vector2 ScrollPosition
	{
		get { return m_scrollPosition; }
	}

	internal override void Layout()
	{
		if (m_autoLayout)
		{
			Flow(m_flowPadding, m_scrollPosition);
		}
	}

	/// <summary>Scrolls sideways just enough for the control to lie within the panel's width.</summary>
	public void ScrollIntoView(dfControl control)
	{
		float left = control.GetAbsolutePosition().x - GetAbsolutePosition().x;
		float right = left + control.Width;
		if (left < 0f)
		{
			ScrollTo(new Vector2(m_scrollPosition.x + left, m_scrollPosition.y));
		}
		else if (right > Width)
		{
			ScrollTo(new Vector2(m_scrollPosition.x + right - Width, m_scrollPosition.y));
		}
	}

	/// <summary>Scrolls back to the start.</summary>
	public void Reset()
	{
		ScrollTo(Vector2.zero);
	}

	/// <summary>Moves the children by the change of offset; ScrollPositionChanged follows a real change only.</summary>
	private void ScrollTo(Vector2 position)
	{
		Vector2 delta = position - m_scrollPosition;
		if (delta == Vector2.zero)
		{
			return;
		}
		m_scrollPosition = position;
		foreach (dfControl c in Controls)
		{
			c.RelativePosition = c.RelativePosition - (Vector3)delta;
		}
		if (ScrollPositionChanged != null)
		{
			ScrollPositionChanged(this, position);
		}
	}
}

/// <summary>A scrollbar's range: ScrollSize is the extent of the view it serves (its own width when it serves none).</summary>
public class dfScrollbar : dfControl
{
	[SerializeField] private float m_maxValue = 100f;
	[NonSerialized] internal dfControl m_view;

	public float ScrollSize
	{
		get { return m_view != null ? m_view.Width : Width; }
	}

	public float MaxValue
	{
		get { return m_maxValue; }
		set { m_maxValue = value; }
	}
}
