/*
 * Makes a renderer flicker with two independent timers. While working, the first timer shifts the
 * material's main texture offset by mvOffset at random intervals. The second timer switches
 * between working and pausing, showing or hiding the renderer as it does.
 */
using UnityEngine;

public class Lightning : MonoBehaviour {
	
	float mfTimer, mfWorkTimer;
	public float mfMinInterval = .1f, mfMaxInterval = 1f;
	
	public float mfMinWorkInterval = .1f, mfMaxWorkInterval = .5f;
	public float mfMinPauseInterval = .1f, mfMaxPauseInterval = .5f;

	public Vector2 mvOffset = new Vector2 (.125f, 0f);
	
	bool m_isWorking = true;

	void Update () {
		if (m_isWorking) {
			mfTimer -= Time.deltaTime;
			if (mfTimer <= 0f) {
				mfTimer = Random.Range (mfMinInterval, mfMaxInterval);
				Vector2 v = renderer.material.mainTextureOffset + mvOffset;
				renderer.material.mainTextureOffset = v;
			}
		}
		// Both timers start at zero, so the first frame shifts the offset once and then toggles to
		// pausing, hiding the renderer for a pause-range interval.
		mfWorkTimer -= Time.deltaTime;
		if (mfWorkTimer <= 0f) {
			m_isWorking = !m_isWorking;
			
			renderer.enabled = m_isWorking;

			mfWorkTimer = m_isWorking ? Random.Range (mfMinWorkInterval, mfMaxWorkInterval) : Random.Range (mfMinPauseInterval, mfMaxPauseInterval);
		}
	}
}
