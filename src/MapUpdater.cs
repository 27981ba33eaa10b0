/*
 * Replaces the road and checkpoint children of a map ground object with fresh copies from a
 * prefab. Execute removes the existing "road" child and every "point_" child, instantiates the
 * prefab at the ground's position and rotation, and moves the instance's children under the
 * ground. It then destroys the emptied instance and clears both references, so each MapUpdater
 * performs one swap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapUpdater
{
	//--------------------------------------------------------------------------
	//  Fields (Private)
	//--------------------------------------------------------------------------
	private GameObject m_mapGround;
	private GameObject m_roadPrefab;
	//--------------------------------------------------------------------------
	//  Constructors
	//--------------------------------------------------------------------------
	public MapUpdater(GameObject mapGround, GameObject roadPrefab)
	{
		m_mapGround = mapGround;
		m_roadPrefab = roadPrefab;
	}
	//--------------------------------------------------------------------------
	//  Public Methods
	//--------------------------------------------------------------------------
	public void Execute()
	{
		// destroy road
		Transform road = m_mapGround.transform.FindChild("road");
		// Object.Destroy only takes effect at the end of the frame, so the road is unparented to
		// drop it from childCount right away; the ground must have a child named "road".
		road.parent = null;
		Object.Destroy(road.gameObject);

		// destroy check points
		for (int k = m_mapGround.transform.childCount - 1; k >= 0; k--)
		{
			Transform child = m_mapGround.transform.GetChild(k);
			if (child.name.StartsWith("point_"))
			{
				child.parent = null;
				Object.Destroy(child.gameObject);
			}
		}

		// Instantiate new road
		Transform roadTransform = (Object.Instantiate(m_roadPrefab, m_mapGround.transform.position, m_mapGround.transform.rotation) as GameObject).transform;

		// The children are copied out first because each reparent removes one from roadTransform
		// and would shift GetChild indices.
		IList<Transform> list = new List<Transform>(roadTransform.childCount);
		int count = roadTransform.childCount;
		for (int k = 0; k < count; k++)
			list.Add(roadTransform.GetChild(k));

		for (int k = 0; k < count; k++)
			list[k].parent = m_mapGround.transform;

		Object.Destroy(roadTransform.gameObject);

		// Both fields are now null, so a second Execute on this instance fails.
		CleanUp();
	}
	//--------------------------------------------------------------------------
	//  CleanUp
	//--------------------------------------------------------------------------
	private void CleanUp()
	{
		m_mapGround = null;
		m_roadPrefab = null;
	}
}
