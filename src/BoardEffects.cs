/*
 * Spawns and times board effects that are parented to this object. Prefab effects are cloned at
 * the board position, attached as children and destroyed after a fixed or computed delay. Two
 * child objects found in Start carry audio, which VolumeEffect and FireSoundEffect switch on and
 * off. Start also hooks the shared mute event so both children follow the global mute setting. The
 * smash methods fall back from mega to super to plain smash when a prefab is unassigned.
 */
using UnityEngine;
using System.Collections;

public class BoardEffects : MonoBehaviour {

	public GameObject prefabShuffleEffect;
	public GameObject prefabShieldEffect;
	public GameObject prefabChest;
	public GameObject prefabBigBooster;
	public GameObject prefabSmashEffect;
	public GameObject prefabSuperSmashEffect;
	public GameObject prefabMegaSmashEffect;
	public GameObject prefabBonusEffect;
	
	GameObject m_shieldEffect;
	GameObject m_volumeEffect;
	GameObject m_fireSoundEffect;

	/// <summary>
	/// Counts chest sequences still running. Each CollectRubyEffect call adds one and a delayed
	/// callback removes it, so overlapping calls keep the flag true until the last one ends.
	/// </summary>
	int m_collectRubyEffect = 0;
	public bool isCollectRubyEffect {
		get {
			return m_collectRubyEffect > 0;
		}
	}
	
	void Start() {
		m_volumeEffect = transform.FindChild("fx_magic").gameObject;
		m_fireSoundEffect = transform.FindChild("FireSoundEffect").gameObject;
		CommonSpace.instance.SoundMuted += OnSoundMuted;
		// Applies the current mute state at once, so the children match the global setting without
		// waiting for the next event.
		OnSoundMuted(CommonSpace.instance.isSoundMuted);
	}
	
	public void ShowShuffleEffect() {
		if ( prefabShuffleEffect != null ) {
			GameObject e = Instantiate(prefabShuffleEffect, transform.position, prefabShuffleEffect.transform.rotation) as GameObject;
			// Translate uses the clone's own axes, so this 2-unit shift follows the prefab's
			// rotation.
			e.transform.Translate(0f, 0f, -2f);
			e.transform.parent = transform;
			Helper.SetGameEffectLayer(e);
			Destroy(e, 3);
		}
	}

	public void ShowInventoryShieldEffect(bool show) {
		if ( prefabShieldEffect != null ) {
			// Only one shield exists at a time: showing while one is up, or hiding when none is,
			// does nothing.
			if ( show && m_shieldEffect == null ) {
				GameObject e = Instantiate(prefabShieldEffect, transform.position, prefabShieldEffect.transform.rotation) as GameObject;
				e.transform.Translate(0f, 0f, -2f);
				e.transform.parent = transform;
				m_shieldEffect = e;
			} else if (!show && m_shieldEffect != null) {
				Destroy(m_shieldEffect);
				m_shieldEffect = null;
			}
		}
	}

	public void VolumeEffect(bool show) {
		if (m_volumeEffect != null) {
			// The object is activated before Play because Unity does not play audio on an inactive
			// object; hiding it also stops the sound.
			m_volumeEffect.SetActive(show);
			if (show) {
				m_volumeEffect.audio.Play();
			} else {
	            m_volumeEffect.audio.Stop();
			}
		}
	}

	public void FireSoundEffect(bool active) {
		if (m_fireSoundEffect != null) {
			if (active) {
				m_fireSoundEffect.audio.Play();
			} else {
				m_fireSoundEffect.audio.Stop();
			}
		}
	}
	
	void OnSoundMuted(bool isMuted) {
		if (m_volumeEffect != null) {
			// The object is switched on only for the mute assignment and then returned to its
			// earlier active state, so muting never changes whether it is shown.
			bool isActive = m_volumeEffect.activeSelf;
			m_volumeEffect.SetActive(true);
			m_volumeEffect.audio.mute = isMuted;
			m_volumeEffect.SetActive(isActive);
		}
		
		if (m_fireSoundEffect != null) {
			bool isActive = m_fireSoundEffect.activeSelf;
			m_fireSoundEffect.SetActive(true);
			m_fireSoundEffect.audio.mute = isMuted;
			m_fireSoundEffect.SetActive(isActive);
		}	
	}	

	public void CollectRubyEffect(int newStarsCount, System.Collections.Generic.IList<Vector3> starPositions, int startPosIndex) {
		if (prefabChest == null) {
			return;
		}

		m_collectRubyEffect++;

		GameObject e = Instantiate(prefabChest, transform.position, prefabChest.transform.rotation) as GameObject;
		var comp = e.AddComponent<Chest>();;
		e.transform.parent = transform;

		// Init returns how long the chest sequence lasts, and that sets when the counter drops
		// again.
		float duration = comp.Init(newStarsCount, starPositions, startPosIndex, prefabBigBooster, prefabBonusEffect);

		LeanTween.delayedCall(duration, () => { m_collectRubyEffect--; });
	}
	
	public void SmashEffect() {
		if ( prefabSmashEffect != null ) {
			// The clone is created with identity rotation so the -4 shift below runs along world
			// z; the prefab rotation is applied only afterwards.
			GameObject e = Instantiate(prefabSmashEffect, transform.position, Quaternion.identity) as GameObject;
			e.transform.Translate(0f, 0f, -4f);
			e.transform.rotation = prefabSmashEffect.transform.rotation;
			e.transform.parent = transform;

			float word_delay = 0.3f;
			float word_time = 1f;
			float effect_delay = 0.1f;
			GameObject word = e.transform.FindChild("smash").gameObject;
			// The word starts hidden and appears at 0.1 s. It then grows to 1.5 times its scale
			// over 1.3 s and fades out from 0.4 s to 1.4 s.
			word.SetActive(false);
			LeanTween.delayedCall(effect_delay, () => {
				word.SetActive(true);
				LeanTween.scale(word, word.transform.localScale * 1.5f, word_time + word_delay).setEase(LeanTweenType.easeOutCirc);
				LeanTween.alpha(word, 0, word_time).setDelay(word_delay);
			});

			// 0.3 + 1 + 0.1 = 1.4 s, which matches the end of both tweens, so the effect is
			// removed just as the word finishes.
			Destroy(e, word_delay + word_time + effect_delay);
			Helper.SetGameEffectLayer(e);
		}		
	}

	public void SuperSmashEffect() {
		if (prefabSuperSmashEffect != null) {
			GameObject e = Instantiate(prefabSuperSmashEffect, transform.position, Quaternion.identity) as GameObject;
			e.transform.Translate(0f, 0f, -4f);
			e.transform.rotation = prefabSuperSmashEffect.transform.rotation;
			e.transform.parent = transform;

			float word_delay = 0.3f;
			float word_time = 1f;
			float effect_delay = 0.1f;
			GameObject word = e.transform.FindChild("smash").gameObject;
			word.SetActive(false);
			LeanTween.delayedCall(effect_delay, () => {
				word.SetActive(true);
				LeanTween.scale(word, word.transform.localScale * 1.5f, word_time + word_delay).setEase(LeanTweenType.easeOutCirc);
				LeanTween.alpha(word, 0, word_time).setDelay(word_delay);
			});
			
			Destroy(e, word_delay + word_time + effect_delay);
			Helper.SetGameEffectLayer(e);
		} else {
			// Without its own prefab, this falls back to the plain smash.
			SmashEffect();
		}
	}

	public void MegaSmashEffect() {
		if (prefabMegaSmashEffect != null) {
			GameObject e = Instantiate(prefabMegaSmashEffect, transform.position, Quaternion.identity) as GameObject;
			e.transform.Translate(0f, 0f, -4f);
			e.transform.rotation = prefabMegaSmashEffect.transform.rotation;
			e.transform.parent = transform;

			float word_delay = 0.3f;
			float word_time = 1f;
			float effect_delay = 0.1f;
			GameObject word = e.transform.FindChild("smash").gameObject;
			word.SetActive(false);
			LeanTween.delayedCall(effect_delay, () => {
				word.SetActive(true);
				LeanTween.scale(word, word.transform.localScale * 1.5f, word_time + word_delay).setEase(LeanTweenType.easeOutCirc);
				LeanTween.alpha(word, 0, word_time).setDelay(word_delay);
			});
			
			Destroy(e, word_delay + word_time + effect_delay);
			Helper.SetGameEffectLayer(e);
		} else {
			// Falls back to super smash, which can fall back again to plain smash.
			SuperSmashEffect();
		}
	}
}
