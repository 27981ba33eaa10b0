/*
 * Snaps a figure to the left of, right of or behind its first recorded local position, and
 * forwards clicks to the MapController along with its checkpoint name. The first placement call
 * captures that start position once, and every later placement is computed from it, so repeated
 * calls never stack offsets. Each placement cancels running tweens before snapping.
 */
using UnityEngine;

public class MapWizardInteractive : MonoBehaviour 
{
	public enum Position
	{
		left,
		right,
		behind,
		random
	}
	//========================================================================
	const float DELTA = 0.65f;
	const float DELTAZ = 0.5f;

	Vector3 m_startPos;
	/// <summary>
	/// This is set on the first placement so that m_startPos is recorded only once.
	/// </summary>
	bool m_isStartPos = false;

	string m_checkPointName = null;
	/// <summary>
	/// Only Left, Right and Behind write this field, so it never holds random.
	/// </summary>
	Position m_position = Position.behind;

	// Use this for initialization
	void Start () 
	{
	}

	//========================================================================
	// Event processing
	//========================================================================
	void OnMouseUpAsButton()
	{
		// This assumes an object tagged MapContainer exists with a MapController below it.
		GameObject mapContainer = GameObject.FindWithTag ("MapContainer");
		MapController mapController = mapContainer.GetComponentInChildren<MapController>();
		mapController.OnWizardClick (m_checkPointName);
	}

	//========================================================================
	// Public
	//========================================================================
	public string checkPointName
	{
		get{ return m_checkPointName; }
		set{ m_checkPointName = value; }
	}

	public Position position
	{
		get{ return m_position; }
	}

	public void SetStartPos()
	{
		if( !m_isStartPos )
		{
			m_isStartPos = true;
			m_startPos = transform.localPosition;
		}
	}

	public void Left()
	{
		SetStartPos ();

		LeanTween.cancel (gameObject);
		m_position = Position.left;
		transform.localPosition = GetPos (m_position);
	}

	public void Behind()
	{
		SetStartPos ();

		LeanTween.cancel (gameObject);
		m_position = Position.behind;
		transform.localPosition = GetPos (m_position);
	}

	public void Right()
	{
		SetStartPos ();

		LeanTween.cancel (gameObject);
		m_position = Position.right;
		transform.localPosition = GetPos (m_position);
	}

	public void RandomPos()
	{
		float value = Random.value;
		// The value is split into rough thirds: for example, 0.2 gives Left, 0.5 gives Right and
		// 0.9 gives Behind.
		if (value < 0.33f)
			Left ();
		else if (value < 0.66f)
			Right ();
		else
			Behind ();
	}

	public void SetPosition( Position pos )
	{
		switch( pos )
		{
		case Position.random:
			RandomPos();
			break;
		case Position.behind:
			Behind();
			break;
		case Position.left:
			Left();
			break;
		case Position.right:
			Right();
			break;
		}
	}

	//========================================================================
	// Private
	//========================================================================
	Vector3 GetPos( Position position )
	{
		// The offsets replace the coordinates rather than adding to them: from a start of (1,2,3),
		// left gives (0.65,2,3), right gives (-0.65,2,3) and behind gives (1,2,-0.5). The random
		// value falls through and returns the start position unchanged.
		Vector3 pos = m_startPos;
		switch (position) 
		{
		case Position.behind:
			pos.z = -DELTAZ;
			break;
		case Position.left:
			pos.x = DELTA;
			break;
		case Position.right:
			pos.x = -DELTA;
			break;
		}
		return pos;
	}
}
