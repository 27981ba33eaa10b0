/*
 * Drives the friends manager from a MonoBehaviour: Update forwards each frame for logout checks,
 * and a coroutine requests data every 30 seconds.
 */
using System.Collections;
using UnityEngine;

public class FriendsUpdater : MonoBehaviour {

	private const float INTERVAL_SEC = 30; // sec
	private int m_counter;
	private bool m_isRunning;
	private float m_updateInterval = INTERVAL_SEC; // 30 seconds

	private void Start() {
		StartUpdate();
	}

	private void Update() {
		CommonSpace.instance.friendsManager.Update();
	}

	private void OnDestroy() {
		StopUpdate();
	}

	private IEnumerator SocialUpdate() {
		while (m_isRunning) {
			// The first score resend comes on the 11th pass, after ten 30-second waits; later ones
			// come every 11 passes.
			if (++m_counter > 10) { // 5 minutes
				CommonSpace.instance.friendsManager.TryUpdateScore();
				m_counter = 0;
			}
			CommonSpace.instance.friendsManager.TryRequestData();
			yield return new WaitForSeconds(m_updateInterval);
		}
	}

	public void StopUpdate() {
		m_isRunning = false;
		StopCoroutine(SocialUpdate());
	}

	public void StartUpdate() {
		m_isRunning = true;
		StartCoroutine(SocialUpdate());
	}
}
