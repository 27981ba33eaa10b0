using UnityEngine;
using System;

/// <summary>
/// Speech panel of the tutorial and of the map's intro and ending pages, with the 3D wizard avatar
/// standing over its "WizardPoint" control. An empty text hides the panel.
/// </summary>
public class DFPanelTutorText : MonoBehaviour
{
	private const float FADE_TIME = 0.3f;
	private const float NEXT_TIME = 0.3f;

	private const string LabelText = "LabelText";
	private const string ButtonContinue = "ButtonContinue";
	private const string WizardPoint = "WizardPoint";
	private const string PanelMask = "PanelMask";

	public GameObject avatarWizardPrefab;

	private dfPanel m_panel;
	private dfLabel m_labelText;
	private dfControl m_buttonContinue;
	private dfControl m_wizardPoint;
	private Vector3 m_startPosition;
	private GameObject m_wizard;
	private Vector3 m_wizardScale;
	private bool m_isNext;

	void Start()
	{
		InitControls();
	}

	/// <summary>
	/// Lazy, because the screens call in from their own Start, which may run before this one. The
	/// designed position is taken once, before anything moves the panel.
	/// </summary>
	private void InitControls()
	{
		if (m_panel != null) {
			return;
		}
		m_panel = GetComponent<dfPanel>();
		m_labelText = m_panel.Find<dfLabel>(LabelText);
		m_buttonContinue = m_panel.Find(ButtonContinue);
		// The shown Continue goes on as a tap on the game's mask does.
		m_buttonContinue.Click += (control, args) => m_panel.Parent.Find(PanelMask).DoClick();
		m_wizardPoint = m_panel.Find(WizardPoint);
		m_startPosition = m_panel.RelativePosition;
		m_buttonContinue.Hide();
	}

	/// <summary>
	/// Starts a sequence of pages: the panel goes back to its designed place, without text and
	/// without the continue button.
	/// </summary>
	public void Init()
	{
		InitControls();
		m_isNext = false;
		UpdatePanelPosition(false);
		ShowButtonContinue(false);
		HideTutorialText();
	}

	public void SetTutorialText(string text)
	{
		InitControls();
		if (string.IsNullOrEmpty(text)) {
			HideTutorialText();
			return;
		}
		m_labelText.Text = text;
		LeanTween.cancel(gameObject);
		if (!m_panel.IsVisible) {
			m_panel.Opacity = 0f;
		}
		m_panel.Show();
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 1f, FADE_TIME).setOnUpdateParam(m_panel);
	}

	/// <summary>
	/// Fades the panel out and clears the text; a panel not on screen is hidden at once.
	/// </summary>
	public void HideTutorialText()
	{
		InitControls();
		LeanTween.cancel(gameObject);
		if (!m_panel.IsVisible) {
			m_panel.Hide();
			m_labelText.Text = string.Empty;
			return;
		}
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 0f, FADE_TIME)
			.setOnUpdateParam(m_panel)
			.setOnComplete((x) => {
				m_panel.Hide();
				m_labelText.Text = string.Empty;
			});
	}

	public void ShowButtonContinue(bool show)
	{
		InitControls();
		m_buttonContinue.IsVisible = show;
	}

	/// <summary>
	/// Makes the wizard (once; none without a prefab) or removes it.
	/// </summary>
	public void InitAvatarWizard(bool show)
	{
		InitControls();
		if (show) {
			if (m_wizard == null && avatarWizardPrefab != null) {
				m_wizard = Instantiate(avatarWizardPrefab) as GameObject;
				m_wizardScale = m_wizard.transform.localScale;
				Helper.SetGameEffectLayer(m_wizard);
			}
		} else if (m_wizard != null) {
			LeanTween.cancel(m_wizard);
			Destroy(m_wizard);
			m_wizard = null;
		}
	}

	/// <summary>
	/// The designed place is the low one; the top place lifts the panel by its own height, so it
	/// clears what lies under its low place (the booster bar on the game screen).
	/// </summary>
	public void UpdatePanelPosition(bool isTop)
	{
		InitControls();
		Vector3 position = m_startPosition;
		if (isTop) {
			position.y -= m_panel.Height;
		}
		m_panel.RelativePosition = position;
	}

	/// <summary>
	/// Puts the wizard, made on first use, over the WizardPoint control: from the GUI camera's
	/// viewport to the world plane z = 0 of the main camera.
	/// </summary>
	public void UpdateWizardAvatarPosition()
	{
		InitAvatarWizard(true);
		if (m_wizard == null) {
			return;
		}
		Vector3 vPos = m_wizardPoint.GUIManager.RenderCamera.WorldToViewportPoint(m_wizardPoint.transform.position);
		vPos.z = -Camera.main.transform.position.z;
		m_wizard.transform.position = Camera.main.ViewportToWorldPoint(vPos);
	}

	/// <summary>
	/// The wizard pulses before the next page; onDone runs once it ends. Taps while it runs are
	/// ignored, so no page is skipped.
	/// </summary>
	public void NextAvatar(Action onDone)
	{
		if (m_isNext) {
			return;
		}
		m_isNext = true;
		if (m_wizard != null && !LeanTween.isTweening(m_wizard)) {
			LeanTween.scale(m_wizard, m_wizardScale * 1.2f, NEXT_TIME).setEase(LeanTweenType.punch);
		}
		LeanTween.delayedCall(NEXT_TIME, () => {
			m_isNext = false;
			if (onDone != null) {
				onDone();
			}
		});
	}
}
