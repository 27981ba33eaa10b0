/*
 * Inspector-assigned prefab arrays for cell bases and decor, with a visual theme.
 */
using UnityEngine;

public class CellObjectSystem : MonoBehaviour {

	public VisualTheme visualTheme;
	
	public GameObject[] cellBase;
	public GameObject[] cellDecorMain;
	public GameObject[] cellDecorRare;
}
