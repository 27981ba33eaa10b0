/*
 * Modal quit-confirmation window. Show localizes the texts once, dims the map through the map
 * controller's dialog background, disables the map and fades the panel in. Hide fades the panel
 * out, and only on completion pops the modal, hides the panel and re-enables the map. m_isHiding
 * marks a fade-out in progress, so a Show during it reverses the fade instead of pushing a second
 * modal. Yes quits the app; No, Close and Escape only hide the window.
 */
using UnityEngine;

public class DFWindowExit : MonoBehaviour {
	private const string ButtonYes = "ButtonYes";
	private const string ButtonNo = "ButtonNo";
	private const string ButtonClose = "ButtonClose";
	private const string LabelName = "LabelName";
	private const string LabelText = "LabelText";
	private dfPanel m_panel;
	private bool m_isHiding;
	private MapController m_mapController;
	private bool m_isInitialized;
	
	private void Start() {
		m_panel = GetComponent<dfPanel>();
		m_panel.Hide();

		//Init moved to Show()
	}

	private void Init() {
		// m_isInitialized makes the texts load once, however many times Show is called.
		if (m_isInitialized)
			return;

		m_isInitialized = true;

		Translations t = CommonSpace.instance.translations;
		m_panel.Find<dfLabel>(LabelName).Text = t.Get("Q_EXIT");
		m_panel.Find<dfLabel>(LabelText).Text = t.Get("Q_TEXT");
		m_panel.Find<dfButton>(ButtonYes).Text = t.Get("Q_YES");
		m_panel.Find<dfButton>(ButtonNo).Text = t.Get("Q_NO");
	}
	
	public void OnKeyEscape() {
		Hide();
	}
	
	public void OnClick(dfControl control, dfMouseEventArgs mouseEvent) {
		switch(mouseEvent.Source.name) {
			case ButtonYes:
				Hide();
				ExitApp();
				break;
			case ButtonNo:
			case ButtonClose:
				Hide();
				break;
		}
	}
	
	public void SetMapController(MapController mapController) {
		m_mapController = mapController;
	}
	
	public void Show() {
		// An already shown window that is not fading out is left alone. A window that is fading
		// out passes, so its fade can be reversed.
		if(!m_isHiding && m_panel.IsVisible) {
			return;
		}

		Init();

		CommonSpace.instance.audioSound.Click();
		if(m_mapController != null) {
			m_mapController.mapEvents.ShowDialogBg(true);
			m_mapController.EnableMap(false);
		}
		LeanTween.cancel(m_panel.gameObject);
		// Pushed here and popped in Hide's completion callback, so every Show that reaches this
		// line must be paired with a Hide. A fading-out window keeps its modal entry.
		if(m_isHiding) {
			m_isHiding = false;
		} else {
			dfGUIManager.PushModal(m_panel);
			m_panel.Opacity = 0f;
		}
		m_panel.Show();
		LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 1f, 0.5f).setOnUpdateParam(m_panel);
	}
	
	public void Hide() {
		// Returns early when the window is hidden, so PopModal is scheduled only for a visible
		// window.
		if(!m_panel.IsVisible) {
			return;
		}
		if(m_mapController != null) {
			m_mapController.mapEvents.ShowDialogBg(false);
		}
		CommonSpace.instance.audioSound.Click();
		m_isHiding = true;
		LeanTween.cancel(m_panel.gameObject);
		LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 0f, 0.5f).setOnUpdateParam(m_panel).setOnComplete((x) => {
			dfGUIManager.PopModal();
			m_panel.Hide();
			if(m_mapController != null) {
				m_mapController.EnableMap(true);
			}
			m_isHiding = false;
		});
	}
	
	private void ExitApp() {
		MenuController.instance.Quit();
	}
}
