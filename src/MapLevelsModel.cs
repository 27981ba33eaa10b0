/*
 * Empty class that holds no state and has only a parameterless constructor.
 */
using UnityEngine;

public class MapLevelsModel {
	public MapLevelsModel() {
		
	}
}
