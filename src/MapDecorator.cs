using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Dresses the drum with trees and buildings beside each checkpoint. Every lap has its own look:
/// lap n uses entry (n-1) mod count of treePrefabs and of buildingPrefabs (a null entry leaves
/// that lap bare). Each half of the drum shows the look of the lap that half is showing.
/// </summary>
public class MapDecorator : MonoBehaviour
{
	// Distance from the road's middle line: trees on one side, buildings on the other.
	private const float SIDE_OFFSET = 1.5f;

	public GameObject[] treePrefabs;
	public GameObject[] buildingPrefabs;

	// [half - 1, look]: one inactive root per half and look, holding that look's copies.
	private GameObject[,] m_trees;
	private GameObject[,] m_buildings;

	/// <summary>
	/// Runs after MapDeformer, while the "point_" children still stand on the drum. The halves are
	/// split as HalfMap splits the checkpoints: the first Count/2 points in CheckPointComparer
	/// order, then the rest.
	/// </summary>
	public void DecorateMap()
	{
		Transform ground = GameObject.FindWithTag("MapGround").transform;
		List<Transform> points = new List<Transform>();
		for (int i = 0; i < ground.childCount; i++)
		{
			Transform child = ground.GetChild(i);
			if (child.name.StartsWith("point_"))
			{
				points.Add(child);
			}
		}
		CheckPointComparer comparer = new CheckPointComparer();
		points.Sort((a, b) => comparer.Compare(a.name, b.name));
		m_trees = Decorate(ground, points, treePrefabs, "trees", SIDE_OFFSET);
		m_buildings = Decorate(ground, points, buildingPrefabs, "buildings", -SIDE_OFFSET);
	}

	/// <summary>
	/// Roots are named "trees_H_L" / "buildings_H_L", never "point_", so the checkpoint scan skips
	/// them. They start inactive until a half is shown.
	/// </summary>
	private GameObject[,] Decorate(Transform ground, IList<Transform> points, GameObject[] prefabs, string name, float side)
	{
		int looks = prefabs == null ? 0 : prefabs.Length;
		GameObject[,] roots = new GameObject[2, looks];
		int halfCount = points.Count / 2;
		for (int half = 0; half < 2; half++)
		{
			for (int look = 0; look < looks; look++)
			{
				GameObject root = new GameObject(string.Format("{0}_{1}_{2}", name, half + 1, look));
				root.transform.parent = ground;
				root.transform.localPosition = Vector3.zero;
				root.transform.localRotation = Quaternion.identity;
				root.SetActive(false);
				roots[half, look] = root;
				if (prefabs[look] == null)
				{
					continue;
				}
				int first = half == 0 ? 0 : halfCount;
				int end = half == 0 ? halfCount : points.Count;
				for (int i = first; i < end; i++)
				{
					GameObject obj = Instantiate(prefabs[look]) as GameObject;
					obj.transform.parent = root.transform;
					obj.transform.localPosition = points[i].localPosition + points[i].localRotation * new Vector3(side, 0f, 0f);
					obj.transform.localRotation = points[i].localRotation;
				}
			}
		}
		return roots;
	}

	public void EnableTrees(int cycleNum, int halfNum)
	{
		Enable(m_trees, cycleNum, halfNum);
	}

	public void EnableBuildings(int cycleNum, int halfNum)
	{
		Enable(m_buildings, cycleNum, halfNum);
	}

	private void Enable(GameObject[,] roots, int cycleNum, int halfNum)
	{
		if (roots == null)
		{
			return;
		}
		int looks = roots.GetLength(1);
		for (int look = 0; look < looks; look++)
		{
			roots[halfNum - 1, look].SetActive(look == (cycleNum - 1) % looks);
		}
	}

	/// <summary>
	/// The copies go with the map ground, which MapController destroys; only the references are
	/// dropped here.
	/// </summary>
	public void CleanUp()
	{
		m_trees = null;
		m_buildings = null;
	}
}
