/*
 * Makes a map creature hop, swell, sometimes spin, play a sound and fire its "move" animation when
 * it is clicked, or when its z position crosses down to -1. Update compares this frame's z with
 * the last one to detect that crossing, and OnMouseDown runs the tweens, then snaps the position
 * and rotation back once they finish.
 */
using UnityEngine;
using System;

public class MapJellyfishInteractive : MonoBehaviour {
	private const float Z = -1f;	// see MapJellyfishMovementController
	private float m_z;

	void Update() {
		float z = m_z;
		m_z = transform.position.z;
		// Fires only on the frame z goes from above -1 to -1 or below, for example from -0.5 to
		// -1, not on every frame it stays there.
		if (z > Z && m_z <= Z) {
			OnMouseDown();
		}
	}

	void Start () {
	
	}

	/// <summary>
	/// Nothing happens while a tween is already running on the object, or while the map is
	/// animating or showing progress.
	/// </summary>
	private void OnMouseDown() {
		if (LeanTween.isTweening(this.gameObject))
			return;

		Vector3 position = transform.position;
		if (position.z < 0 && !CommonSpace.instance.isMapAnimateToCurrent && !CommonSpace.instance.isMapShowProgress) {
			Vector3 localPos = transform.localPosition;
			Quaternion localRot = transform.localRotation;
			// h is the hop height, and each leg lasts h × 0.2 s (0.4–0.7 s). Two ping-pong loops
			// go up and back, scaling by h × 0.5 + 1, for example 2.5× at h = 3.
			float h = UnityEngine.Random.Range(2f, 3.5f);
			float time = h * 0.2f;
			Vector3 initialScale = transform.localScale;
			LeanTween.moveLocalY(gameObject, h, time).setEase(LeanTweenType.easeOutQuad).setLoopPingPong().setLoopCount(2);
			LeanTween.scale(gameObject, initialScale * (h * 0.5f + 1), time).setEase(LeanTweenType.easeOutQuad).setLoopPingPong().setLoopCount(2);
			// With 70% chance, the creature makes one full turn in a random direction about one of
			// three axes, each picked about a third of the time, over the same 2 × time.
			if (UnityEngine.Random.value < 0.7f) {
				float r = UnityEngine.Random.value;
				var aroundVector = r < 0.33f ? Vector3.right : (r < 0.66 ? Vector3.up : Vector3.forward);
				var dir = UnityEngine.Random.value < 0.5f ? 1 : -1;
				LeanTween.rotateAround(gameObject, aroundVector, 360 * dir, time * 2).setEase(LeanTweenType.easeInOutSine).setLoopCount(1);
			}
			CommonSpace.instance.audioSound.MapMonsterDance();
			GetComponent<Animator>().SetTrigger("move");
			// After the whole hop, the position and rotation captured before the tweens are
			// restored, if the object still exists.
			LeanTween.delayedCall(time * 2, () => {
				if (this.gameObject != null) {
					transform.localPosition = localPos;
					transform.localRotation = localRot;
				}
			});
		}
	}
}
