/*
 * Empty component: Start and Update have no body.
 */
using UnityEngine;

public class FlyingText : MonoBehaviour
{
	void Start()
	{
	}



	void Update ()
	{
	}
}
