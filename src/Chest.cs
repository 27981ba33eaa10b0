using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The ruby chest BoardEffects.CollectRubyEffect puts on the board for newly earned rubies: the
/// chest pops up, sends one big ruby to each new ruby mark of the score bar, one after another
/// with a bonus burst where it lands, then shrinks away and is destroyed.
/// </summary>
public class Chest : MonoBehaviour
{
	private const float APPEAR_TIME = 0.5f;
	private const float FLY_TIME = 1.0f;
	private const float FLY_INTERVAL = 0.3f;
	private const float HIDE_TIME = 0.5f;
	private const float BONUS_TIME = 2.0f;

	/// <summary>
	/// The rubies fly to starPositions[startPosIndex] onwards, newStarsCount of them. Returns the
	/// whole effect's length in seconds.
	/// </summary>
	public float Init(int newStarsCount, IList<Vector3> starPositions, int startPosIndex, GameObject bigBoosterPrefab, GameObject bonusEffectPrefab)
	{
		Helper.SetGameEffectLayer(gameObject);
		Vector3 scale = transform.localScale;
		transform.localScale = Vector3.zero;
		LeanTween.scale(gameObject, scale, APPEAR_TIME).setEase(LeanTweenType.easeOutBack);

		float flyEnd = APPEAR_TIME;
		for (int i = 0; i < newStarsCount && startPosIndex + i < starPositions.Count; i++)
		{
			float delay = APPEAR_TIME + i * FLY_INTERVAL;
			FlyRuby(starPositions[startPosIndex + i], delay, bigBoosterPrefab, bonusEffectPrefab);
			flyEnd = delay + FLY_TIME;
		}

		LeanTween.scale(gameObject, Vector3.zero, HIDE_TIME).setDelay(flyEnd).setEase(LeanTweenType.easeInBack);
		Destroy(gameObject, flyEnd + HIDE_TIME);
		return flyEnd + HIDE_TIME;
	}

	private void FlyRuby(Vector3 target, float delay, GameObject rubyPrefab, GameObject bonusPrefab)
	{
		if (rubyPrefab == null)
		{
			return;
		}

		// Beside the chest, not in it, so the chest shrinking away leaves the ruby as it is.
		GameObject ruby = Instantiate(rubyPrefab, transform.position, rubyPrefab.transform.rotation) as GameObject;
		ruby.transform.parent = transform.parent;
		Helper.SetGameEffectLayer(ruby);
		target.z = ruby.transform.position.z;
		LeanTween.move(ruby, target, FLY_TIME).setDelay(delay).setEase(LeanTweenType.easeInExpo).setOnComplete((x) => {
			if (bonusPrefab != null)
			{
				GameObject bonus = Instantiate(bonusPrefab, target, bonusPrefab.transform.rotation) as GameObject;
				bonus.transform.parent = ruby.transform.parent;
				Helper.SetGameEffectLayer(bonus);
				Destroy(bonus, BONUS_TIME);
			}
			Destroy(ruby);
		});
	}
}
