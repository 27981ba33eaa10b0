using UnityEngine;

/**
 * This behaviour opens tooltip information per type using script. The tooltip is
 * a message related with that particular item, like bonuses in the board,
 * label popup or game hint.
 */
public class DFToolTipHandler : MonoBehaviour
{
	/**************************************************************************/
	public const float WAIT_DURATION = 1.0f;

	public ToolTipType m_toolTipType;

	private dfControl m_control;
	private float m_timeAtButtonDown;
	private bool m_isPressed;
	private DFToolTip m_toolTip;

	private void Start()
	{
		m_control = GetComponent<dfControl>();
		if(m_control != null)
		{
			m_control.IsInteractive = true;
			m_control.MouseDown += OnMouseDown;
			m_control.MouseUp += OnMouseUp;
		}
	}

	private void Update()
	{
		// When the user touch the mouse and wait WAIT_DURATION time, the
		// tooltip will be displayed.
		if(m_isPressed && Time.time - m_timeAtButtonDown > WAIT_DURATION)
			ShowToolTip();
	}

	private void ShowToolTip()
	{
		if(!IsInside())
			return;

		if(m_toolTip == null)
			m_toolTip = MenuController.instance.dfToolTip.GetComponent<DFToolTip>();

		m_toolTip.Show(m_toolTipType, m_control);
	}

	private void OnMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
	{
		m_timeAtButtonDown = Time.time;
		m_isPressed = true;
	}

	private void OnMouseUp(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if(m_isPressed)
		{
			m_isPressed = false;
			ShowToolTip();
		}
	}

	/**
	 * Always false for now, so no tooltip is shown.
	 */
	private bool IsInside()
	{
		// Every call to ShowToolTip returns here, so the tooltip lookup and Show are not reached.
		return false;
	}
}
