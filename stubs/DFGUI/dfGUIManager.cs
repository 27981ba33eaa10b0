// Stand-in for Daikon Forge GUI (DFGUI), not the library itself: dfGUIManager (the "UI Root": screen size, render camera, modal stack, mouse and key input) and dfInputManager, written from the callers in src.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the "UI Root" object; the controls on its child objects are the top controls, in z-order. The GUI is
/// FixedHeight pixels high and as wide as the screen's aspect makes it; the render camera (orthographic, size 1,
/// centred on the root, culling nothing; made as a child of the root unless one is given) sees exactly that screen.
/// Each frame it turns the mouse into MouseDown, MouseUp and Click on the control under it, and key releases into
/// KeyUp on the focused control.
/// </summary>
public class dfGUIManager : MonoBehaviour
{
	[SerializeField] private int m_fixedHeight = 1136;
	[SerializeField] private Camera m_renderCamera;
	[NonSerialized] private dfList<dfControl> m_controls;
	[NonSerialized] private dfControl m_pressed;

	private static readonly List<dfControl> s_modal = new List<dfControl>();
	private static readonly List<dfGUIManager> s_managers = new List<dfGUIManager>();
	private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>((KeyCode[])Enum.GetValues(typeof(KeyCode)));
	internal static dfControl s_focus;
	internal static dfGUIManager s_last;

	private void Awake()
	{
		Register();
	}

	private void OnDestroy()
	{
		s_managers.Remove(this);
	}

	private void Register()
	{
		if (!s_managers.Contains(this))
		{
			s_managers.Add(this);
		}
		s_last = this;
	}

	/// <summary>The GUI height in pixels, whatever the screen's.</summary>
	public int FixedHeight
	{
		get { return m_fixedHeight; }
		internal set { m_fixedHeight = value; }
	}

	internal float UnitsPerPixel
	{
		get { return 2f / m_fixedHeight; }
	}

	/// <summary>The screen in GUI pixels: FixedHeight high, as wide as the screen's aspect.</summary>
	public Vector2 GetScreenSize()
	{
		return new Vector2(m_fixedHeight * (float)Screen.width / Screen.height, m_fixedHeight);
	}

	/// <summary>The camera that maps the controls' transforms to the viewport; made on first use when none was given.</summary>
	public Camera RenderCamera
	{
		get
		{
			if (m_renderCamera == null)
			{
				m_renderCamera = GetComponentInChildren<Camera>();
			}
			if (m_renderCamera == null)
			{
				GameObject go = new GameObject("UI Camera");
				go.transform.SetParent(transform, false);
				go.transform.localPosition = new Vector3(0f, 0f, -10f);
				m_renderCamera = go.AddComponent<Camera>();
				m_renderCamera.orthographic = true;
				m_renderCamera.orthographicSize = 1f;
				// Controls have no colliders (the manager finds the control under a tap), so its rays hit nothing.
				m_renderCamera.cullingMask = 0;
			}
			return m_renderCamera;
		}
		internal set { m_renderCamera = value; }
	}

	/// <summary>The top controls, back to front.</summary>
	internal dfList<dfControl> Controls
	{
		get
		{
			if (m_controls == null)
			{
				m_controls = new dfList<dfControl>();
			}
			dfControl.Sync(transform, m_controls);
			return m_controls;
		}
	}

	#region Modal
	/// <summary>While a control is modal, taps outside it are ignored.</summary>
	public static void PushModal(dfControl control)
	{
		s_modal.Add(control);
	}

	public static void PopModal()
	{
		if (s_modal.Count > 0)
		{
			s_modal.RemoveAt(s_modal.Count - 1);
		}
	}

	/// <summary>The top of the modal stack, or null; destroyed controls (a scene left behind) drop off.</summary>
	public static dfControl GetModalControl()
	{
		while (s_modal.Count > 0 && s_modal[s_modal.Count - 1] == null)
		{
			s_modal.RemoveAt(s_modal.Count - 1);
		}
		return s_modal.Count > 0 ? s_modal[s_modal.Count - 1] : null;
	}
	#endregion

	#region Input
	/// <summary>The control at a screen point in pixels (y up), inside the modal control if there is one.</summary>
	internal dfControl HitTest(Vector3 screenPoint)
	{
		float k = m_fixedHeight / (float)Screen.height;
		Vector2 p = new Vector2(screenPoint.x * k, (Screen.height - screenPoint.y) * k);
		dfControl modal = GetModalControl();
		if (modal != null)
		{
			return modal.GUIManager == this && modal.IsVisible ? dfControl.HitTest(modal, p, modal.GetAbsolutePosition() - modal.RelativePosition) : null;
		}
		dfList<dfControl> top = Controls;
		for (int i = top.Count - 1; i >= 0; i--)
		{
			dfControl hit = dfControl.HitTest(top[i], p, Vector3.zero);
			if (hit != null)
			{
				return hit;
			}
		}
		return null;
	}

	private void Update()
	{
		Register();
		if (Input.GetMouseButtonDown(0))
		{
			m_pressed = HitTest(Input.mousePosition);
			if (m_pressed != null)
			{
				dfControl.RaiseMouse(m_pressed, 0, new dfMouseEventArgs(m_pressed));
			}
		}
		if (Input.GetMouseButtonUp(0) && m_pressed != null)
		{
			dfControl pressed = m_pressed;
			m_pressed = null;
			dfControl.RaiseMouse(pressed, 1, new dfMouseEventArgs(pressed));
			if (HitTest(Input.mousePosition) == pressed)
			{
				pressed.Tapped();
				dfControl.RaiseMouse(pressed, 2, new dfMouseEventArgs(pressed));
			}
		}
		dfControl focus = s_focus;
		if (focus != null && focus.IsVisible && focus.GUIManager == this)
		{
			foreach (KeyCode key in s_keys)
			{
				if (Input.GetKeyUp(key))
				{
					dfControl.RaiseKeyUp(focus, key);
				}
			}
		}
	}

	internal static dfControl ControlUnderMouse()
	{
		foreach (dfGUIManager m in s_managers.ToArray())
		{
			if (m == null)
			{
				s_managers.Remove(m);
				continue;
			}
			dfControl hit = m.HitTest(Input.mousePosition);
			if (hit != null)
			{
				return hit;
			}
		}
		return null;
	}
	#endregion
}

/// <summary>Mouse input of the GUI (the work is done by dfGUIManager each frame).</summary>
public static class dfInputManager
{
	/// <summary>The control under the mouse now, or null.</summary>
	public static dfControl ControlUnderMouse
	{
		get { return dfGUIManager.ControlUnderMouse(); }
	}
}
