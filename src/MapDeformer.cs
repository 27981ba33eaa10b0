using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Bends the flat road of the map around the drum. Each child of the map ground is read as a
/// spot on the unrolled drum surface: local z is the distance along the road, x the offset across
/// it and y the height above the surface. Execute wraps the children about the drum's X axis and
/// records each child's angle in degrees by name. Like MapUpdater it is single-use.
/// </summary>
public class MapDeformer
{
	//--------------------------------------------------------------------------
	//  Constants
	//--------------------------------------------------------------------------
	// Distance of the road from the drum axis: the length of the view direction (0, 31.8, 13.4)
	// that MapController turns the current point to.
	public const float RADIUS = 34.5f;
	//--------------------------------------------------------------------------
	//  Fields (Private)
	//--------------------------------------------------------------------------
	private GameObject m_mapGround;
	private IDictionary<string, float> m_nameToAngle;
	//--------------------------------------------------------------------------
	//  Constructors
	//--------------------------------------------------------------------------
	public MapDeformer(GameObject mapGround, IDictionary<string, float> nameToAngle)
	{
		m_mapGround = mapGround;
		m_nameToAngle = nameToAngle;
	}
	//--------------------------------------------------------------------------
	//  Public Methods
	//--------------------------------------------------------------------------
	/// <summary>
	/// A spot at distance z lands at angle z / RADIUS about +X from the drum's +Y, so a road laid
	/// along +z climbs the drum the way MapController turns it forward: point_1 first, then the
	/// next ones at growing angles. The table is refilled, since the map is rebuilt on each show.
	/// </summary>
	public void Execute()
	{
		m_nameToAngle.Clear();
		Transform ground = m_mapGround.transform;
		for (int k = 0; k < ground.childCount; k++)
		{
			Transform child = ground.GetChild(k);
			Vector3 position = child.localPosition;
			float angle = position.z / RADIUS * Mathf.Rad2Deg;
			Quaternion turn = Quaternion.AngleAxis(angle, Vector3.right);
			child.localPosition = turn * new Vector3(position.x, RADIUS + position.y, 0f);
			child.localRotation = turn * child.localRotation;
			m_nameToAngle[child.name] = angle;
		}
		CleanUp();
	}
	//--------------------------------------------------------------------------
	//  CleanUp
	//--------------------------------------------------------------------------
	private void CleanUp()
	{
		m_mapGround = null;
		m_nameToAngle = null;
	}
}
