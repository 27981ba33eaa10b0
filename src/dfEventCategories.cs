using UnityEngine;

/// <summary>
/// Defines the method signature for events that report changes to
/// a child control of a container control, such as when a child control
/// is added or removed from the container
/// </summary>
[dfEventCategory("Child Controls")]
public delegate void ChildControlEventHandler(dfControl container, dfControl child);

/// <summary>
/// Defines the method signature for events that are triggered in response
/// to a click or tap event
/// </summary>
[dfEventCategory("General")]
public delegate void ControlCallbackHandler(dfControl control);

/// <summary>
/// Defines the method signature for multi-touch events, which are raised in response to multi-touch
/// events for control that was "tapped" by 2 or more touches
/// </summary>
[dfEventCategory("Mouse Input")]
public delegate void ControlMultiTouchEventHandler(dfControl control, dfTouchEventArgs touchData);

/// <summary>
/// Defines the method signature for events that report information about drag gestures
/// </summary>
[dfEventCategory("Drag and Drop")]
public delegate void DragEventHandler(dfControl control, dfDragEventArgs dragEvent);

/// <summary>
/// Defines the method signature for events that report information about focus changes
/// </summary>
[dfEventCategory("Focus")]
public delegate void FocusEventHandler(dfControl control, dfFocusEventArgs args);
