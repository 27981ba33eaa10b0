// Stand-in for Daikon Forge GUI (DFGUI), not the library itself: the event delegates, event arguments and small types named by the game's code and by src/dfEventCategories.cs, IDFMultiRender.cs, IDFTouchInputSource.cs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// The host (click, type, check, show) works the controls through the stand-in's internal members.
[assembly: InternalsVisibleTo("host")]

/// <summary>A property of a control changed (IsVisibleChanged, CheckChanged, TextChanged, ItemClicked, ScrollPositionChanged).</summary>
public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);

/// <summary>Click, MouseDown and MouseUp.</summary>
public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);

/// <summary>KeyUp on the focused control.</summary>
public delegate void KeyPressHandler(dfControl control, dfKeyEventArgs keyEvent);

/// <summary>Names the designer category of an event delegate.</summary>
[AttributeUsage(AttributeTargets.Delegate)]
public class dfEventCategoryAttribute : Attribute
{
	public dfEventCategoryAttribute(string category)
	{
		Category = category;
	}

	public string Category { get; private set; }
}

/// <summary>
/// An event that bubbles from its source control up through the parents until a handler calls Use().
/// </summary>
public class dfControlEventArgs
{
	internal dfControlEventArgs(dfControl source)
	{
		Source = source;
	}

	/// <summary>The control the event started on.</summary>
	public dfControl Source { get; private set; }

	internal bool Used { get; private set; }

	/// <summary>Marks the event handled: it goes no further up the tree.</summary>
	public void Use()
	{
		Used = true;
	}
}

public class dfMouseEventArgs : dfControlEventArgs
{
	internal dfMouseEventArgs(dfControl source) : base(source) { }
}

public class dfKeyEventArgs : dfControlEventArgs
{
	internal dfKeyEventArgs(dfControl source, KeyCode key) : base(source)
	{
		KeyCode = key;
	}

	public KeyCode KeyCode { get; private set; }
}

/// <summary>Named by the DragEventHandler delegate in src; no drag events are raised.</summary>
public class dfDragEventArgs : dfControlEventArgs
{
	internal dfDragEventArgs(dfControl source) : base(source) { }
}

/// <summary>Named by the FocusEventHandler delegate in src; no focus events are raised.</summary>
public class dfFocusEventArgs : dfControlEventArgs
{
	internal dfFocusEventArgs(dfControl source) : base(source) { }
}

/// <summary>Named by the ControlMultiTouchEventHandler delegate in src; no multi-touch events are raised.</summary>
public class dfTouchEventArgs : dfMouseEventArgs
{
	internal dfTouchEventArgs(dfControl source) : base(source) { }
}

/// <summary>Named by IDFTouchInputSource in src; input here comes from the mouse.</summary>
public class dfTouchInfo
{
}

/// <summary>Named by IDFMultiRender in src; nothing is drawn.</summary>
public class dfRenderData
{
}

/// <summary>The list type of dfControl.Controls: a live, ordered list.</summary>
public class dfList<T> : List<T>
{
}
