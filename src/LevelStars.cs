/*
 * Toggles up to four child objects named Star1 to Star4 and turns the visible ones to face the
 * main camera each frame. The children are looked up lazily on the first Show or ShowStars call. A
 * missing child is skipped by every later operation.
 */
using UnityEngine;

public class LevelStars : MonoBehaviour
{
	private GameObject m_star1;
	private GameObject m_star2;
	private GameObject m_star3;
	private GameObject m_star4;

	private static Material s_lightMaterial;
	private static Material s_darkMaterial;

	private bool m_isInitialized;

	private void Init()
	{
		// Only the first child with each name is kept; children with other names are ignored.
		for(int i = 0; i < transform.childCount; i++)
		{
			GameObject child = transform.GetChild(i).gameObject;
			if(m_star1 == null && child.name == "Star1")
			{
				m_star1 = child;
			}
			else if(m_star2 == null && child.name == "Star2")
			{
				m_star2 = child;
			}
			else if(m_star3 == null && child.name == "Star3")
			{
				m_star3 = child;
			}
			else if(m_star4 == null && child.name == "Star4")
			{
				m_star4 = child;
			}
		}

		m_isInitialized = true;
	}

	public void Show(bool show)
	{
		if(!m_isInitialized)
			Init();

		// Star1 acts as the marker for the whole group: without it nothing is toggled.
		if(m_star1 == null)
			return;

		m_star1.SetActive(show);
		ShowStar(m_star2, show);
		ShowStar(m_star3, show);
		ShowStar(m_star4, show);
	}

	public void ShowStars(int count, int max)
	{
		if(!m_isInitialized)
			Init();

		// A star is active when its index is above count but not above max, e.g. count 1 and max 3
		// activate Star2 and Star3 and hide Star1 and Star4.
		ShowStar(m_star1, count < 1 && max >= 1);
		ShowStar(m_star2, count < 2 && max >= 2);
		ShowStar(m_star3, count < 3 && max >= 3);
		ShowStar(m_star4, count < 4 && max >= 4);
	}

	private void ShowStar(GameObject obj, bool show)
	{
		if(obj != null && obj.activeSelf != show)
			obj.SetActive(show);
	}

	private void Update()
	{
		Billboard(m_star1);
		Billboard(m_star2);
		Billboard(m_star3);
		Billboard(m_star4);
	}

	private void Billboard(GameObject obj)
	{
		if(obj != null && obj.activeSelf)
		{
			// Only stars with a negative world z are rotated, with the look direction running from
			// the camera to the star.
			if(obj.transform.position.z < 0)
			{
				obj.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.position + obj.transform.position, Vector3.up);
			}
		}
	}
}
