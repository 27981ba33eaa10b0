/*
 * Sorts balls handed to it into plain balls, monsters and non-monster artefacts, and also groups
 * the artefacts by type. It also keeps a plate count that callers set directly. Clear resets the
 * counts and lists but keeps each type key with an empty list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialStepBallCounter {
	public TutorialStepBallCounter()
	{
		m_balls = new List<BallModel>();
		m_monsters = new List<ArtefactModel>();
		m_notAMonsters = new List<ArtefactModel>();
		m_artefactsDict = new Dictionary<ArtefactType, IList<ArtefactModel>>();
	}
	
	public int plates { get { return m_plates;} set { m_plates = value;} }
	public IList<BallModel> balls { get { return m_balls; } }
	public IList<ArtefactModel> monsters { get { return m_monsters; } }
	public IList<ArtefactModel> notAMonsters { get { return m_notAMonsters; } }
	public IDictionary<ArtefactType, IList<ArtefactModel>> artefactsDict { get { return m_artefactsDict; } }
	
	/// <summary>
	/// Returns null only for a type never added. After Clear, a type seen before gives an empty
	/// list instead.
	/// </summary>
	public IList<ArtefactModel> GetArtefactsByType(ArtefactType type)
	{
		if (!m_artefactsDict.ContainsKey(type))
			return null;
		return m_artefactsDict[type];
	}
	
	public int GetArtefactCount(ArtefactType type)
	{
		if (!m_artefactsDict.ContainsKey(type))
			return 0;
		return m_artefactsDict[type].Count;
	}
	
	/// <summary>
	/// Null is ignored. An artefact goes into its type list and into either the monster or the
	/// non-monster list. Any other ball goes into balls.
	/// </summary>
	public void Add(BallModel bm)
	{
		if (bm == null)
			return;
		
		if (bm is ArtefactModel)
		{
			ArtefactModel artefact = bm as ArtefactModel;
			ArtefactType type = artefact.type;
			if (!m_artefactsDict.ContainsKey(type))
				m_artefactsDict[type] = new List<ArtefactModel>();
			m_artefactsDict[type].Add(artefact);
			
			if (artefact.isMonster)
				m_monsters.Add(artefact);
			else
				m_notAMonsters.Add(artefact);
			
		}
		else
		{
			m_balls.Add(bm);
		}
	}
	
	public void Clear()
	{
		m_plates = 0;
		m_balls.Clear();
		m_monsters.Clear();
		m_notAMonsters.Clear();
		
		foreach (KeyValuePair<ArtefactType, IList<ArtefactModel>> kvp in m_artefactsDict)
		{
			kvp.Value.Clear();
		}
	}
	
	IDictionary<ArtefactType, IList<ArtefactModel>> m_artefactsDict;
	IList<ArtefactModel> m_monsters;
	IList<ArtefactModel> m_notAMonsters;
	IList<BallModel> m_balls;
	int m_plates;
}
