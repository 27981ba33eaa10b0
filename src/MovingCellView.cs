using UnityEngine;

/// <summary>
/// Sits on the arrow of a moving cell (CellView.directionPrefab). When the cell's group is blocked
/// and turns round, the arrow turns half a circle to the new direction.
/// </summary>
public class MovingCellView : MonoBehaviour
{
	public void Turn(float time)
	{
		// Relative turn, so it ends where DrawDirection would set the opposite arrow.
		LeanTween.rotateAround(gameObject, Vector3.forward, 180.0f, time);
	}
}
