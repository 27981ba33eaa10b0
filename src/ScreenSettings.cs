using UnityEngine;

/// <summary>
/// Fixes the reference height at 800 and derives the width from the screen aspect.
/// </summary>
public class ScreenSettings
{
	/**************************************************************************/
	private static ScreenSettings s_instance;

	private bool m_initialized;
	private float m_factor = 1.0f;

	private ScreenSettings()
	{
		Init();
	}

	private static float SCREEN_WIDTH = 480.0f;
	private static float SCREEN_HEIGHT = 800.0f;
	/**
	 * It need to be the same that configured. Whatever, it is the reference.
	 */
	public static float width
	{
		get { return SCREEN_WIDTH; }
	}

	public static float height
	{
		get { return SCREEN_HEIGHT; }
	}

	/**
	 * Singleton.
	 */
	public static ScreenSettings instance
	{
		get
		{
			if(s_instance == null)
				s_instance = new ScreenSettings();

			return s_instance;
		}
	}

	public void Init()
	{
		if(m_initialized)
			return;

		m_initialized = true;
		// A 1600x960 screen gives factor 1.2 and reference width 800.
		m_factor = Screen.height / SCREEN_HEIGHT;
		SCREEN_WIDTH = Screen.width / m_factor;
	}

	public void SetGuiMatrix()
	{
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(m_factor, m_factor, 1.0f));
	}

	/**
	 * Readonly: returns the base scale of the coordinates (x,y) of GUI.
	 * Could be used by IMGUI only.
	 */
	public float factor
	{
		get { return m_factor; }
	}
}
