/*
 * Holds one half of the map's checkpoints, chosen by halfNum, with name and object lookups into
 * that half. It also keeps at most one wizard avatar and one current-checkpoint effect placed on
 * it. SetCheckPoints must run before the lookups, which use the dictionaries it builds.
 * PlaceWizard creates, moves or destroys the wizard and the effect depending on whether the named
 * checkpoint lies in this half, and CleanUp drops the lists and destroys both objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HalfMap {
	private int m_halfNum;
	private int m_cycle;
	private IList<GameObject> m_checkPoints;
	private IDictionary<GameObject, int> m_mapCheckPointToIndex;
	private IDictionary<string, int> m_mapCheckPointNameToIndex;
	private GameObject m_wizard;
	private GameObject m_currentEffect;
	/// <summary>
	/// Checkpoint where the wizard was last placed. It is compared with the wizard's own
	/// checkPointName to skip redundant moves.
	/// </summary>
	private string m_wizardCheckPointName;
	
	public HalfMap(int halfNum) {
		this.m_halfNum = halfNum;
	}

	public int halfNum {
		get {
			return this.m_halfNum;
		}
	}

	public int cycle {
		get {
			return this.m_cycle;
		}
		set {
			this.m_cycle = value;
		}
	}

	public IList<GameObject> checkPoints {
		get {
			return m_checkPoints;
		}
	}

	public GameObject wizard {
		get {
			return this.m_wizard;
		}
	}
	
	public void DestroyWizard() {
		if(m_wizard != null) {
			MonoBehaviour.Destroy(m_wizard);
			m_wizard = null;
			m_wizardCheckPointName = null;
		}

	}
	
	public void DestroyCurrentEffect() {
		if(m_currentEffect != null) {
			MonoBehaviour.Destroy(m_currentEffect);
			m_currentEffect = null;
		}
	}

	public void SetCheckPoints(IList<GameObject> allCheckPoints) {
		// Half 1 takes the first Count/2 items and any other halfNum takes the rest, so an odd
		// count gives the extra item to the second half. Example: 7 checkpoints give half 1
		// indices 0–2 and half 2 indices 3–6. Indices in both maps are local to this half, and a
		// repeated name maps to its last index.
		int halfCount = allCheckPoints.Count / 2;
		int leftPos = m_halfNum == 1 ? 0 : halfCount;
		int rightPos = m_halfNum == 1 ? halfCount : allCheckPoints.Count;
		// GetRange returns a new list, so this half owns its copy.
		m_checkPoints = (allCheckPoints as List<GameObject>).GetRange(leftPos, rightPos - leftPos);
		if(m_mapCheckPointToIndex == null) {
			m_mapCheckPointToIndex = new Dictionary<GameObject, int>();
			m_mapCheckPointNameToIndex = new Dictionary<string, int>();
		}
		m_mapCheckPointToIndex.Clear();
		m_mapCheckPointNameToIndex.Clear();
		for(int i = 0; i < m_checkPoints.Count; ++i) {
			GameObject checkPoint = m_checkPoints[i];
			m_mapCheckPointToIndex[checkPoint] = i;
			m_mapCheckPointNameToIndex[checkPoint.name] = i;
		}
	}
	
	public bool BelongsTo(GameObject checkPoint) {
		return m_mapCheckPointToIndex.ContainsKey(checkPoint);
	}
	
	public bool BelongsTo(string checkPointName) {
		return m_mapCheckPointNameToIndex.ContainsKey(checkPointName);
	}
	
	public GameObject GetCheckPoint(string name) {
		// Returns null before the lookup, because a Dictionary throws on a null key.
		if(name == null) {
			return null;
		}
		int index = -1;
		if(m_mapCheckPointNameToIndex.TryGetValue(name, out index)) {
			return (m_checkPoints[index] as GameObject);
		}
		return null;
	}
	
	public void PlaceWizard(string currentCheckPointName, GameObject mapWizardPrefab, GameObject mapCurrentEffectPrefab, MapWizardInteractive.Position wizardPos) {
		// A name outside this half resolves to null, which destroys this half's wizard and effect.
		// Only the half that holds the current checkpoint keeps them.
		m_wizardCheckPointName = currentCheckPointName;
		GameObject currentCheckPoint = GetCheckPoint(currentCheckPointName);
		AddWizardAvatar(currentCheckPoint == null ? null : currentCheckPoint.transform, mapWizardPrefab, wizardPos);
		AddCurrentEffect(currentCheckPoint == null ? null : currentCheckPoint.transform, mapCurrentEffectPrefab);
	}

	private void AddWizardAvatar(Transform checkpoint, GameObject mapWizardPrefab, MapWizardInteractive.Position wizardPos) {
		if(checkpoint == null) {
			DestroyWizard();
			return;
		}
		// The first placement instantiates the prefab under the checkpoint's parent. Later calls
		// move the existing wizard only when its recorded checkpoint name differs.
		if(m_wizard == null) {
			if(mapWizardPrefab != null) {
				Vector3 position = checkpoint.position;
				Quaternion rotation = checkpoint.rotation;
				m_wizard = GameObject.Instantiate(mapWizardPrefab, position, rotation) as GameObject;
				m_wizard.transform.parent = checkpoint.parent;
				MapWizardInteractive wizardInteractive = m_wizard.GetComponentInChildren<MapWizardInteractive>();
				wizardInteractive.SetPosition(wizardPos);
				wizardInteractive.checkPointName = m_wizardCheckPointName;
			}
		} else {
			MapWizardInteractive wizardInteractive = m_wizard.GetComponentInChildren<MapWizardInteractive>();
			if(wizardInteractive.checkPointName != m_wizardCheckPointName) {
				Vector3 position = checkpoint.position;
				Quaternion rotation = checkpoint.rotation;
				m_wizard.transform.position = position;
				m_wizard.transform.rotation = rotation;
				wizardInteractive.SetPosition(wizardPos);
				wizardInteractive.checkPointName = m_wizardCheckPointName;
			}
		}
	}

	private void AddCurrentEffect(Transform checkpoint, GameObject mapCurrentEffectPrefab) {
		if(checkpoint == null) {
			DestroyCurrentEffect();
			return;
		}
		// The effect is created once, then re-parented and moved on every call.
		if(m_currentEffect == null && mapCurrentEffectPrefab != null) {
			m_currentEffect = GameObject.Instantiate(mapCurrentEffectPrefab) as GameObject;
		}
		if(m_currentEffect != null) {
			m_currentEffect.transform.parent = checkpoint.parent;
			m_currentEffect.transform.position = checkpoint.position;
			m_currentEffect.transform.rotation = checkpoint.rotation;
		}
	}

	public void CleanUp() {
		// Clearing this list clears only this half's own GetRange copy, not the caller's list.
		if(m_checkPoints != null) {
			m_checkPoints.Clear();
			m_checkPoints = null;
		}
		if(m_mapCheckPointToIndex != null) {
			m_mapCheckPointToIndex.Clear();
			m_mapCheckPointToIndex = null;
			m_mapCheckPointNameToIndex.Clear();
			m_mapCheckPointNameToIndex = null;
		}
		DestroyWizard();
		DestroyCurrentEffect();
	}
	
	public override string ToString() {
		return string.Format("[HalfMap: halfNum={0}, cycle={1}, m_wizard={2}, m_currentEffect={3}]", m_halfNum, m_cycle, m_wizard, m_currentEffect);
	}
}
