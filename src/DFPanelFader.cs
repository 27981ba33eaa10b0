using UnityEngine;
using System;

/// <summary>
/// Full-screen panel that covers the screen between two screens. FadeOut covers it, runs the
/// callback and uncovers it again; FadeIn uncovers it at once. isTransition is true while either
/// fade runs.
/// </summary>
public class DFPanelFader : MonoBehaviour
{
	private const float FADE_TIME = 0.3f;

	private dfPanel m_panel;
	private bool m_isTransition;
	private bool m_isCovering;

	public bool isTransition
	{
		get { return m_isTransition; }
	}

	void Awake()
	{
		m_panel = GetComponent<dfPanel>();
	}

	void Start()
	{
		// The screen starts uncovered unless a fade was asked for before Start.
		if (!m_isTransition) {
			m_panel.Opacity = 0f;
			m_panel.Hide();
		}
	}

	/// <summary>
	/// The callback runs once the screen is fully covered (it usually switches the screen), and
	/// the screen is uncovered after it.
	/// </summary>
	public void FadeOut(Action onCovered)
	{
		m_isTransition = true;
		m_isCovering = true;
		LeanTween.cancel(gameObject);
		m_panel.Show();
		m_panel.BringToFront();
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 1f, FADE_TIME)
			.setOnUpdateParam(m_panel)
			.setOnComplete((x) => {
				m_isCovering = false;
				if (onCovered != null) {
					onCovered();
				}
				FadeIn(null);
			});
	}

	/// <summary>
	/// Screens call this when they become visible. While a FadeOut is still covering the screen
	/// the call is left to that FadeOut, which uncovers once its callback has run.
	/// </summary>
	public void FadeIn(Action onUncovered)
	{
		if (m_isCovering) {
			return;
		}
		if (!m_panel.IsVisible) {
			m_isTransition = false;
			if (onUncovered != null) {
				onUncovered();
			}
			return;
		}
		m_isTransition = true;
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 0f, FADE_TIME)
			.setOnUpdateParam(m_panel)
			.setOnComplete((x) => {
				m_panel.Hide();
				m_isTransition = false;
				if (onUncovered != null) {
					onUncovered();
				}
			});
	}
}
