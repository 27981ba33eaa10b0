/*
 * Makes a map figure hop with a random vertical bounce, a sideways sway and a sound, either when
 * tapped or when its z crosses down through -2. The hop is skipped while it is already tweening,
 * while z is at or above 0, or while the map is animating or showing progress.
 */
using UnityEngine;

public class MapWarriorInteractive : MonoBehaviour 
{
	const float Z = -2f;
	float m_z;

	void Update() 
	{
		float prev = m_z;
		m_z = transform.position.z;

		// This fires only on the one frame where z goes from above -2 to -2 or below.
		if (prev > Z && m_z <= Z)
			OnMouseDown();
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	//========================================================================
	// Event processing
	//========================================================================
	void OnMouseDown()
	{
		if (LeanTween.isTweening(gameObject))
			return;

		if (transform.position.z >= 0)
			return;

		if (CommonSpace.instance.isMapAnimateToCurrent || CommonSpace.instance.isMapShowProgress)
			return;

		float dy = Random.Range(0.6f, 1.6f);
		float tY = 0.15f;

		int sign = (Random.value < 0.5f) ? -1 : 1;

		LeanTween.moveLocalY (gameObject, dy, tY).setEase (LeanTweenType.easeOutQuad).setLoopPingPong ().setLoopCount (4);
		LeanTween.moveLocalX (gameObject, sign * Random.Range(0.3f, 1f), tY*2f).setEase (LeanTweenType.linear).setLoopPingPong ().setLoopCount (2);

		CommonSpace.instance.audioSound.SelectTerminator ();
	}
}
