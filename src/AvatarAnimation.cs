/*
 * Swings the object's local y rotation between minAngle and maxAngle at random times using
 * LeanTween. Update starts each swing when its time arrives; Init flips direction and schedules
 * the next.
 */
using UnityEngine;

public class AvatarAnimation : MonoBehaviour {
	public float minInterval =1f;
	public float maxInterval =3f;

	public float minDuration =1f;
	public float maxDuration =3f;

	public float minAngle =0;
	public float maxAngle =30;

	private float m_animationTime =-1;	
	private float m_duration;
	private bool m_isForward;

	// Use this for initialization
	void Start () {
	
		Init(true);
	}
	
	// Update is called once per frame
	void Update () {

		if( m_animationTime >=0 ){
			if( Time.time >= m_animationTime ){
				LeanTween.rotateLocal(gameObject,new Vector3(0,(m_isForward)?maxAngle:minAngle,0), m_duration);
				Init(false);
				
			}
		}

		
	}
	
	void Init(bool firstTime){
		
		m_isForward = !m_isForward;
		m_duration = Random.Range(minDuration, maxDuration);
		// The first swing starts at once and goes to maxAngle; later waits cover a random pause
		// plus the newly drawn duration.
		m_animationTime = (firstTime)? 0: Time.time +  Random.Range(minInterval, maxInterval) + m_duration ;
		
	}
}
