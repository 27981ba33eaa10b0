using UnityEngine;

/// <summary>
/// Score box of the win dialog: either the score just made on the level or the best score kept
/// for it.
/// </summary>
public class DFPanelScore : MonoBehaviour
{
	private const string LabelScore = "LabelScore";

	private dfLabel m_labelScore;

	/// <summary>
	/// The label is looked up on first use, because the win dialog can call this before Start. A
	/// map level's win is saved before the dialog shows, so its best score already counts it.
	/// </summary>
	public void ShowScore(int level, bool isCurrent)
	{
		if (m_labelScore == null) {
			m_labelScore = GetComponent<dfPanel>().Find<dfLabel>(LabelScore);
		}
		int score = isCurrent ?
			CommonSpace.instance.gameController.rubyScoreSystem.score :
			Mathf.RoundToInt(CommonSpace.instance.levelsRubySystem.GetScoreForLevel(level));
		m_labelScore.Text = score.ToString();
	}
}
