// Stand-in for Daikon Forge GUI (DFGUI), not the library itself: dfControl, the base of every control (tree, Find, visibility, opacity, geometry, z-order, layout, events and by-name signals), written from the callers in src.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// A control is a MonoBehaviour on a GameObject; its child controls are the dfControls on its child GameObjects, kept
/// in Controls in z-order (index 0 at the back). The GameObject's local position is the control's place: GUI pixels
/// (y down) from the parent's top-left corner, stored y up and scaled by the manager's units per pixel; a control
/// right under the "UI Root" manager is placed from the screen centre, so the render camera sees the screen.
/// Events start at a control and bubble up through the parents: the C# event of each control, then the by-name
/// signal (OnClick, OnCheckChanged, OnTextChanged, OnIsVisibleChanged) to the scripts on its GameObject.
/// </summary>
public abstract class dfControl : MonoBehaviour, IDFControlHost
{
	[SerializeField] private bool m_isVisible = true;
	[SerializeField] private bool m_isEnabled = true;
	[SerializeField] private bool m_isInteractive = true;
	[SerializeField] private float m_opacity = 1f;
	[SerializeField] private Color m_color = Color.white;
	[SerializeField] private Vector2 m_size;
	/// <summary>The place in the parent's Controls; AddControl always appends, whatever it holds (-1 = at the end).</summary>
	public int zindex = -1;
	[NonSerialized] private object m_tag;
	[NonSerialized] private dfList<dfControl> m_controls;
	[NonSerialized] private int m_layoutSuspended;

	private static readonly Dictionary<string, MethodInfo> s_handlers = new Dictionary<string, MethodInfo>();

	public event MouseEventHandler Click;
	public event MouseEventHandler MouseDown;
	public event MouseEventHandler MouseUp;
	public event KeyPressHandler KeyUp;
	public event PropertyChangedEventHandler<bool> IsVisibleChanged;

	#region Tree
	public dfControl Parent
	{
		get
		{
			Transform p = transform.parent;
			return p == null ? null : p.GetComponent<dfControl>();
		}
	}

	public dfList<dfControl> Controls
	{
		get
		{
			if (m_controls == null)
			{
				m_controls = new dfList<dfControl>();
			}
			Sync(transform, m_controls);
			return m_controls;
		}
	}

	/// <summary>
	/// Keeps a control list in step with the child objects: drops destroyed or moved controls and appends the controls
	/// of children it does not hold yet (a tree built as GameObjects, or a copy made by Instantiate).
	/// </summary>
	internal static void Sync(Transform t, dfList<dfControl> list)
	{
		list.RemoveAll(c => c == null || c.transform.parent != t);
		for (int i = 0; i < t.childCount; i++)
		{
			dfControl c = t.GetChild(i).GetComponent<dfControl>();
			if (c != null && !list.Contains(c))
			{
				list.Add(c);
			}
		}
		for (int i = 0; i < list.Count; i++)
		{
			list[i].zindex = i;
		}
	}

	/// <summary>The list this control is ordered in: its parent's Controls, or the manager's for a top control.</summary>
	private dfList<dfControl> Siblings
	{
		get
		{
			dfControl p = Parent;
			if (p != null)
			{
				return p.Controls;
			}
			dfGUIManager m = transform.parent == null ? null : transform.parent.GetComponent<dfGUIManager>();
			return m == null ? null : m.Controls;
		}
	}

	/// <summary>The first control of that name below this one, direct children before deeper levels.</summary>
	public dfControl Find(string controlName)
	{
		return Find<dfControl>(controlName);
	}

	/// <summary>As Find, skipping controls of that name that are not a T.</summary>
	public T Find<T>(string controlName) where T : dfControl
	{
		Queue<dfControl> queue = new Queue<dfControl>(Controls);
		while (queue.Count > 0)
		{
			dfControl c = queue.Dequeue();
			if (c.name == controlName && c is T)
			{
				return (T)c;
			}
			foreach (dfControl child in c.Controls)
			{
				queue.Enqueue(child);
			}
		}
		return null;
	}

	/// <summary>True for this control and every control below it.</summary>
	public bool Contains(dfControl child)
	{
		for (dfControl c = child; c != null; c = c.Parent)
		{
			if (c == this)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>Moves the control under this one, at the end of Controls, keeping its local place, size and turn.</summary>
	public void AddControl(dfControl child)
	{
		if (child.Parent != this)
		{
			child.transform.SetParent(transform, false);
		}
		Controls.Remove(child);
		m_controls.Add(child);
		Sync(transform, m_controls);
		PerformLayout();
	}

	public T AddControl<T>() where T : dfControl
	{
		return (T)AddControl(typeof(T));
	}

	public dfControl AddControl(Type controlType)
	{
		GameObject go = new GameObject(controlType.Name);
		dfControl c = (dfControl)go.AddComponent(controlType);
		AddControl(c);
		return c;
	}

	/// <summary>
	/// Adds a copy of a prefab (or of a control already in the scene) at the end of Controls, at the original's place
	/// relative to its own parent, and returns the copy's root control.
	/// </summary>
	public dfControl AddPrefab(GameObject prefab)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		dfControl c = go.GetComponent<dfControl>();
		if (c == null)
		{
			Destroy(go);
			throw new ArgumentException("The prefab " + prefab.name + " has no dfControl");
		}
		go.name = prefab.name;
		go.transform.SetParent(transform, false);
		go.transform.localPosition = prefab.transform.localPosition;
		go.transform.localRotation = prefab.transform.localRotation;
		go.transform.localScale = prefab.transform.localScale;
		AddControl(c);
		return c;
	}

	/// <summary>Detaches a child without destroying it: it leaves Controls and has no parent until it is added again.</summary>
	public void RemoveControl(dfControl child)
	{
		if (child.Parent != this)
		{
			return;
		}
		Controls.Remove(child);
		child.transform.SetParent(null, false);
		Sync(transform, m_controls);
		PerformLayout();
	}
	#endregion

	#region Order
	public int ZOrder
	{
		get
		{
			dfList<dfControl> siblings = Siblings;
			return siblings == null ? zindex : siblings.IndexOf(this);
		}
		set
		{
			dfList<dfControl> siblings = Siblings;
			if (siblings == null)
			{
				zindex = value;
				return;
			}
			siblings.Remove(this);
			siblings.Insert(Mathf.Clamp(value, 0, siblings.Count), this);
			for (int i = 0; i < siblings.Count; i++)
			{
				siblings[i].zindex = i;
			}
			if (Parent != null)
			{
				Parent.PerformLayout();
			}
		}
	}

	public void BringToFront()
	{
		ZOrder = int.MaxValue;
	}

	public void SendToBack()
	{
		ZOrder = 0;
	}
	#endregion

	#region State
	/// <summary>Get: shown by its own flag and all its parents'. Set: the own flag; IsVisibleChanged follows every change seen.</summary>
	public bool IsVisible
	{
		get
		{
			dfControl p = Parent;
			return m_isVisible && (p == null || p.IsVisible);
		}
		set
		{
			if (m_isVisible == value)
			{
				return;
			}
			dfControl p = Parent;
			m_isVisible = value;
			if (p == null || p.IsVisible)
			{
				RaiseVisibleChanged(this, value);
			}
		}
	}

	internal bool IsVisibleSelf
	{
		get { return m_isVisible; }
	}

	public void Show()
	{
		IsVisible = true;
	}

	public void Hide()
	{
		IsVisible = false;
	}

	/// <summary>The control, then each child whose own flag lets the change through, unless a handler changed it back meanwhile.</summary>
	private static void RaiseVisibleChanged(dfControl c, bool value)
	{
		if (c.IsVisible != value)
		{
			return;
		}
		if (c.IsVisibleChanged != null)
		{
			c.IsVisibleChanged(c, value);
		}
		Signal(c, "OnIsVisibleChanged", value);
		foreach (dfControl child in c.Controls.ToArray())
		{
			if (child.m_isVisible)
			{
				RaiseVisibleChanged(child, value);
			}
		}
	}

	/// <summary>The control's own opacity, 0..1; what is seen is the product with its parents' (EffectiveOpacity).</summary>
	public float Opacity
	{
		get { return m_opacity; }
		set { m_opacity = Mathf.Clamp01(value); }
	}

	internal float EffectiveOpacity
	{
		get
		{
			dfControl p = Parent;
			return p == null ? m_opacity : m_opacity * p.EffectiveOpacity;
		}
	}

	public Color Color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public object Tag
	{
		get { return m_tag; }
		set { m_tag = value; }
	}

	/// <summary>Whether a tap can land on it (children are tried first either way).</summary>
	public bool IsInteractive
	{
		set { m_isInteractive = value; }
	}

	internal bool IsEnabled
	{
		get
		{
			dfControl p = Parent;
			return m_isEnabled && (p == null || p.IsEnabled);
		}
	}

	/// <summary>A disabled control and its children take no taps.</summary>
	public void Disable()
	{
		m_isEnabled = false;
	}

	/// <summary>Keys go to the focused control (KeyUp).</summary>
	public void Focus()
	{
		dfGUIManager.s_focus = this;
	}

	/// <summary>Asks for a redraw; nothing is drawn here.</summary>
	public void Invalidate()
	{
	}
	#endregion

	#region Geometry
	public dfGUIManager GUIManager
	{
		get
		{
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				dfGUIManager m = t.GetComponent<dfGUIManager>();
				if (m != null)
				{
					return m;
				}
			}
			return null;
		}
	}

	/// <summary>World units per GUI pixel (a detached control uses the last manager's).</summary>
	private float UnitsPerPixel
	{
		get
		{
			dfGUIManager m = GUIManager ?? dfGUIManager.s_last;
			return m == null ? 1f : m.UnitsPerPixel;
		}
	}

	/// <summary>The screen size for a control right under the manager (placed from the screen centre), else zero.</summary>
	private Vector2 OriginOffset
	{
		get
		{
			Transform p = transform.parent;
			dfGUIManager m = p == null ? null : p.GetComponent<dfGUIManager>();
			return m == null ? Vector2.zero : m.GetScreenSize() * 0.5f;
		}
	}

	public Vector2 Size
	{
		get { return m_size; }
		set { m_size = value; }
	}

	public float Width
	{
		get { return m_size.x; }
		set { m_size.x = value; }
	}

	public float Height
	{
		get { return m_size.y; }
	}

	/// <summary>GUI pixels, y down, from the parent's top-left corner (from the screen's for a top control).</summary>
	public Vector3 RelativePosition
	{
		get
		{
			Vector3 p = transform.localPosition / UnitsPerPixel;
			Vector2 o = OriginOffset;
			return new Vector3(p.x + o.x, o.y - p.y, p.z);
		}
		set
		{
			Vector2 o = OriginOffset;
			transform.localPosition = new Vector3(value.x - o.x, o.y - value.y, value.z) * UnitsPerPixel;
		}
	}

	/// <summary>GUI pixels, y up, from the parent's origin: (x, -y) of RelativePosition for a child control.</summary>
	public Vector3 Position
	{
		get { return transform.localPosition / UnitsPerPixel; }
		set { transform.localPosition = value * UnitsPerPixel; }
	}

	/// <summary>The top-left corner in screen GUI pixels (y down), the sum of the RelativePositions up the tree.</summary>
	public Vector3 GetAbsolutePosition()
	{
		Vector3 pos = Vector3.zero;
		for (dfControl c = this; c != null; c = c.Parent)
		{
			pos += c.RelativePosition;
		}
		return pos;
	}

	/// <summary>
	/// The visible, interactive, enabled control at a screen GUI point, front-most first (children before their parent);
	/// origin is the top-left corner of the control's parent on the screen.
	/// </summary>
	internal static dfControl HitTest(dfControl c, Vector2 point, Vector3 origin)
	{
		if (!c.m_isVisible)
		{
			return null;
		}
		Vector3 a = origin + c.RelativePosition;
		dfList<dfControl> children = c.Controls;
		for (int i = children.Count - 1; i >= 0; i--)
		{
			dfControl hit = HitTest(children[i], point, a);
			if (hit != null)
			{
				return hit;
			}
		}
		if (!c.m_isInteractive || !c.IsEnabled)
		{
			return null;
		}
		bool inside = point.x >= a.x && point.y >= a.y && point.x < a.x + c.Width && point.y < a.y + c.Height;
		return inside ? c : null;
	}
	#endregion

	#region Layout
	public void SuspendLayout()
	{
		m_layoutSuspended++;
	}

	public void ResumeLayout()
	{
		if (m_layoutSuspended > 0)
		{
			m_layoutSuspended--;
		}
		PerformLayout();
	}

	/// <summary>Lays the children out again (flow layout), unless layout is suspended.</summary>
	public void PerformLayout()
	{
		if (m_layoutSuspended == 0)
		{
			Layout();
		}
	}

	/// <summary>Lays the children out again in Controls order.</summary>
	public void ResetLayout()
	{
		PerformLayout();
	}

	/// <summary>Panels with AutoLayout flow their children; other controls leave them where they are.</summary>
	internal virtual void Layout()
	{
	}

	/// <summary>Places the shown children left to right in Controls order, padding around each, minus the scroll offset.</summary>
	internal void Flow(RectOffset padding, Vector2 scroll)
	{
		float x = 0f;
		foreach (dfControl c in Controls)
		{
			if (!c.m_isVisible)
			{
				continue;
			}
			x += padding.left;
			c.RelativePosition = new Vector3(x - scroll.x, padding.top - scroll.y);
			x += c.Width + padding.right;
		}
	}

	/// <summary>Moves the children together so that their bounding box is centred in this control.</summary>
	public void CenterChildControls()
	{
		dfList<dfControl> children = Controls;
		if (children.Count == 0)
		{
			return;
		}
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max = new Vector2(float.MinValue, float.MinValue);
		foreach (dfControl c in children)
		{
			Vector3 p = c.RelativePosition;
			min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
			max = new Vector2(Mathf.Max(max.x, p.x + c.Width), Mathf.Max(max.y, p.y + c.Height));
		}
		Vector2 shift = (m_size - (max - min)) * 0.5f - min;
		foreach (dfControl c in children)
		{
			c.RelativePosition = c.RelativePosition + (Vector3)shift;
		}
	}

	/// <summary>Sizes the control to reach the right and bottom edges of its children.</summary>
	public void FitToContents()
	{
		Vector2 max = Vector2.zero;
		foreach (dfControl c in Controls)
		{
			Vector3 p = c.RelativePosition;
			max = new Vector2(Mathf.Max(max.x, p.x + c.Width), Mathf.Max(max.y, p.y + c.Height));
		}
		m_size = max;
	}
	#endregion

	#region Events
	/// <summary>Raises Click with this control as the source, as a tap would after the mouse went up.</summary>
	public void DoClick()
	{
		RaiseMouse(this, 2, new dfMouseEventArgs(this));
	}

	/// <summary>A player's tap: MouseDown, MouseUp, then Click with the by-name OnClick.</summary>
	internal void Tap()
	{
		RaiseMouse(this, 0, new dfMouseEventArgs(this));
		RaiseMouse(this, 1, new dfMouseEventArgs(this));
		Tapped();
		RaiseMouse(this, 2, new dfMouseEventArgs(this));
	}

	/// <summary>What a control does itself when tapped, before Click (a checkbox toggles).</summary>
	internal virtual void Tapped()
	{
	}

	/// <summary>kind 0 = MouseDown, 1 = MouseUp, 2 = Click (then the by-name OnClick), up the tree until used.</summary>
	internal static void RaiseMouse(dfControl source, int kind, dfMouseEventArgs args)
	{
		for (dfControl c = source; c != null && !args.Used; c = c.Parent)
		{
			MouseEventHandler handler = kind == 0 ? c.MouseDown : kind == 1 ? c.MouseUp : c.Click;
			if (handler != null)
			{
				handler(c, args);
			}
			if (kind == 2 && !args.Used)
			{
				SignalObject(c.gameObject, "OnClick", new object[] { source, args });
			}
		}
	}

	internal static void RaiseKeyUp(dfControl source, KeyCode key)
	{
		dfKeyEventArgs args = new dfKeyEventArgs(source, key);
		for (dfControl c = source; c != null && !args.Used; c = c.Parent)
		{
			if (c.KeyUp != null)
			{
				c.KeyUp(c, args);
			}
		}
	}

	/// <summary>Sends a property signal (source, value) by name to the scripts of the source and of each parent.</summary>
	internal static void Signal(dfControl source, string method, object value)
	{
		object[] args = new object[] { source, value };
		for (dfControl c = source; c != null; c = c.Parent)
		{
			SignalObject(c.gameObject, method, args);
		}
	}

	/// <summary>
	/// Calls the method of that name on each script of the object (private ones too): one taking the given arguments,
	/// else one taking none. The controls themselves are skipped.
	/// </summary>
	private static void SignalObject(GameObject go, string method, object[] args)
	{
		foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
		{
			if (script is dfControl)
			{
				continue;
			}
			MethodInfo m = FindHandler(script.GetType(), method, args);
			if (m == null)
			{
				continue;
			}
			try
			{
				m.Invoke(script, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}

	private static MethodInfo FindHandler(Type type, string method, object[] args)
	{
		string key = type.FullName + "." + method;
		MethodInfo found;
		if (s_handlers.TryGetValue(key, out found))
		{
			return found;
		}
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			MethodInfo noArgs = null;
			foreach (MethodInfo m in t.GetMethods(flags))
			{
				if (m.Name != method)
				{
					continue;
				}
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
				{
					noArgs = m;
				}
				else if (ps.Length == args.Length && Fits(ps, args))
				{
					found = m;
					break;
				}
			}
			found = found ?? noArgs;
		}
		s_handlers[key] = found;
		return found;
	}

	private static bool Fits(ParameterInfo[] ps, object[] args)
	{
		for (int i = 0; i < ps.Length; i++)
		{
			if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i]))
			{
				return false;
			}
		}
		return true;
	}
	#endregion
}
