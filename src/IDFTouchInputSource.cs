using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A touch source polled by the input module.
/// </summary>
public interface IDFTouchInputSource
{

	//======================================================================
	#region Properties 

	/// <summary>
	/// Returns the number of active touches
	/// </summary>
	int TouchCount { get; }

	/// <summary>
	/// Gets the list of active touches
	/// </summary>
	IList<dfTouchInfo> Touches { get; }

	#endregion

	//======================================================================
	#region Public methods 

	/// <summary>
	/// Processes events that happened since the last time this method was called
	/// </summary>
	void Update();

	/// <summary>
	/// Returns the touch data for the touch at the specified index
	/// </summary>
	dfTouchInfo GetTouch( int index );

	#endregion

}
