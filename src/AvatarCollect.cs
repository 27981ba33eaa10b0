/*
 * Toggles looping LeanTween spin or bob animations on this object and plays one-shot punch-scale
 * and tilt tweens.
 */
using UnityEngine;

public class AvatarCollect : MonoBehaviour
{
	/// <summary>
	/// Shared by Rotate and Pulse, so either call returns early when the value already matches;
	/// Rotate(true) followed by Pulse(true) starts no bobbing.
	/// </summary>
	private bool m_effect;
	private Vector3 m_initPosition;

	public AvatarCollect()
	{
	}

	public void Rotate( bool effect )
	{
		if ( effect != m_effect )
		{
			m_effect = effect;
			if ( m_effect )
			{
				// A loop count of -1 spins endlessly, one full turn every 12 seconds, until the
				// tween is cancelled.
				LeanTween.rotateAround( gameObject, Vector3.back, 360, 12 ).setLoopClamp().setLoopCount( -1 );
			}
			else
				LeanTween.cancel( gameObject );
		}
	}

	public void Pulse( bool effect )
	{
		if ( effect != m_effect )
		{
			m_effect = effect;
			LeanTween.cancel( gameObject );
			if ( m_effect )
			{
				var rotation = transform.eulerAngles;
				rotation.z = 0;
				transform.localEulerAngles = rotation;
				// Saved so Pulse(false) can snap back from wherever the ping-pong stopped.
				m_initPosition = transform.localPosition;
				LeanTween.moveLocalY( gameObject, gameObject.transform.localPosition.y + 0.15f, Random.Range( 0.3f, 0.8f ) ).setLoopPingPong();
			}
			else
				transform.localPosition = m_initPosition;
		}
	}

	public void Effect()
	{
		LeanTween.scale( gameObject, Vector3.one * 1f, 1.0f ).setEase( LeanTweenType.punch ).setDelay( 1.0f );
	}

	public void EffectFinished()
	{
		LeanTween.rotateZ( gameObject, -90f, 0.2f ).setDelay( 0.5f );
	}
}
