using UnityEngine;

/// <summary>
/// Frame counter on its dfLabel: shows the frames per second measured over each half second.
/// MenuController enables it only in the full version.
/// </summary>
public class DFFPSLabel : MonoBehaviour
{
	private const float UPDATE_INTERVAL = 0.5f;

	private dfLabel m_label;
	private int m_frames;
	private float m_startTime;

	void Start()
	{
		m_label = GetComponent<dfLabel>();
		m_startTime = Time.time;
	}

	void Update()
	{
		m_frames++;
		float time = Time.time - m_startTime;
		if (time >= UPDATE_INTERVAL) {
			m_label.Text = string.Format("FPS {0}", Mathf.RoundToInt(m_frames / time));
			m_frames = 0;
			m_startTime = Time.time;
		}
	}
}
