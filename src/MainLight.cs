/*
 * Sways the object's rotation in a slow loop from Awake onward, and can stop it and return the
 * object to its starting rotation.
 */
using UnityEngine;

public class MainLight : MonoBehaviour {
	enum Effect {
		None = 0,
		Rotation = 1
	};
	
	private Effect m_effect;
	private Quaternion m_initialRotation;
	private float m_startTime;
    
    //-------------------------------------------------------------------------
    private void Awake() {
		m_initialRotation = transform.rotation;
		EffectRotation();
	}
	
	//-------------------------------------------------------------------------
	private void Update() {
		if(m_effect == Effect.Rotation) {
			// The phase advances 0.085 turns per second, about one cycle every 11.8 s; pitch
			// swings between 20 and 40 degrees and yaw between -60 and -20.
			float t = (Time.time - m_startTime) * Mathf.PI * 2 * 0.085f;
			transform.eulerAngles = new Vector3(Mathf.Cos(t)*10+30, Mathf.Sin(t)*20-40, 0);
		}
	}

    //-------------------------------------------------------------------------
    public void EffectRotation() {
		m_effect = Effect.Rotation;
		m_startTime = Time.time;
	}

    //-------------------------------------------------------------------------
    public void Stop() {
		transform.rotation = m_initialRotation;
		m_effect = Effect.None;
	}
}
