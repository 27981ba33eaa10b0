/*
 * Shows board info and an elapsed-time label on a main bottom panel. Start finds both labels by
 * name. ShowInfo builds the info text and calls UpdateShowInfo, which shows the info label and
 * time label and starts a once-per-second Timer coroutine only when the full version has info
 * display turned on. When the display is turned off, it hides both labels instead. m_isTiming
 * guards against starting a second coroutine and also ends the Timer loop when cleared.
 */
using UnityEngine;
using System.Collections;

public class DFBottomBarMain : MonoBehaviour 
{
	private const string LabelInfo = "LabelInfo";
	
	private const string LabelTime = "LabelTime";

	private dfPanel m_panel;
	
	private dfLabel m_labelInfo;

	private dfLabel m_labelTime;
	
	private bool m_isTiming = false;

	private void Start()
	{
		m_panel = GetComponent<dfPanel>();
		
		m_labelInfo = m_panel.Find<dfLabel>(LabelInfo);
		
		m_labelTime = m_panel.Find<dfLabel>(LabelTime);
	}

	public void OnKeyEscape()
	{
		// The left menu panel is looked up on every Escape press rather than cached in Start, and
		// the key press is forwarded to its DFBottomLeftMenu.
		dfPanel panelLeftMenu = m_panel.Find<dfPanel>("PanelLeftMenu");

		DFBottomLeftMenu bottomLeftMenu = panelLeftMenu.GetComponent<DFBottomLeftMenu>();

		bottomLeftMenu.OnKeyEscape();
	}

	public void ShowInfo()
	{
		BoardData boardData = CommonSpace.instance.gameController.boardData;
		
		// Extends the other bar's info text with chain length and level number, for example
		// "...\n[c:5, add:3, chain:4] (level 7)".
		string info = Settings.isFullVersion ? string.Concat(boardData.typeKindString,
		                                                      ": ", 
		                                                      boardData.name,
		                                                      "\n[c:",
		                                                      boardData.parameters.numColors,
		                                                      ", add:",
		                                                      boardData.parameters.numAddNew,
		                                                      ", chain:",
															  boardData.parameters.chainLength,
		                                                      "] (level ",
		                                                      CommonSpace.instance.gameController.levelNum,
		                                                      ")") : string.Empty;
		
		m_labelInfo.Text = info;

		UpdateShowInfo();
	}

	public void UpdateShowInfo()
	{
		bool isVisible = Settings.isFullVersion && Settings.isShowInfo;

		m_labelInfo.IsVisible = isVisible;

		if (isVisible)
		{
			// Only the first call while visible starts Timer and shows the time label, so repeated
			// calls never run two loops.
			if (!m_isTiming) 
			{
				m_isTiming = true;

				StartCoroutine(Timer());

				m_labelTime.Show();
			}
	    }
		else
		{
			// Clearing m_isTiming makes the running Timer loop exit at its next check, within
			// about one second.
			if (m_isTiming) 
			{
				StopCoroutine(Timer());

    			m_isTiming = false;
				
				m_labelTime.Hide();
			}
		}
	}

	private IEnumerator Timer()
	{
		while (m_isTiming) 
		{
			// While the state is GAME_IDLE the label is not updated and keeps its last text.
			if (CommonSpace.instance.gameController.state != GameState.GAME_IDLE)
			{
				
				int sec = Mathf.RoundToInt(CommonSpace.instance.gameController.levelTimeSec);
				
				// For example, 125.4 seconds rounds to 125 and is shown as "2:05".
				m_labelTime.Text = string.Format("{0:0}:{1:00}", sec/60, sec%60);
			}

			yield return new WaitForSeconds(1.0f);
		}
	}
}
