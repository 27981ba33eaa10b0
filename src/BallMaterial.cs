/*
 * Caches one tinted copy of a material per colour type, with a separate cache for each material
 * kind that all instances share through a static map.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallMaterial
{
	private static IDictionary<MaterialsEnum, IDictionary<int, Material>> s_mapTypeToMapMaterial;
	private IDictionary<int, Material> m_mapColorTypeToMaterial;

	public BallMaterial(MaterialsEnum key)
	{
		if (s_mapTypeToMapMaterial == null)
		{
			s_mapTypeToMapMaterial = new Dictionary<MaterialsEnum, IDictionary<int, Material>>();
		}
		if (!s_mapTypeToMapMaterial.ContainsKey(key))
		{
			s_mapTypeToMapMaterial[key] = new Dictionary<int, Material>();
		}
		m_mapColorTypeToMaterial = s_mapTypeToMapMaterial[key];
	}

	public Material GetColoredMaterial(int colorType, Material m)
	{
		// This is null only after CleanUp, and the untinted material is then returned.
		if (m_mapColorTypeToMaterial == null)
		{
			return m;
		}
		// The first request for a colour copies the given material; later requests return that
		// copy even if a different material is passed.
		if (!m_mapColorTypeToMaterial.ContainsKey(colorType))
		{
			var generated = new Material(m);
			generated.color = BallColors.ColorByType(colorType);
			m_mapColorTypeToMaterial[colorType] = generated;
		}
		return m_mapColorTypeToMaterial[colorType];
	}

	public void CleanUp()
	{
		// Detaches only this instance; the shared static cache keeps its materials.
		m_mapColorTypeToMaterial = null;
	}

	public enum MaterialsEnum
	{
		Dweller,
		Warrior
	}
}
