using UnityEngine;
using System;

/// <summary>
/// Lives panel of the map: the number of lives and the time left until the next one grows, both
/// kept current from LivesSystem's events. It also opens the lives purchase in DFBuy.
/// </summary>
public class DFLivesSystem : MonoBehaviour
{
	private const int LIVES_TO_BUY = 3;

	private const string LabelLives = "LabelLives";
	private const string LabelTime = "LabelTime";
	private const string SpriteHeart = "SpriteHeart";

	private dfPanel m_panel;
	private dfLabel m_labelLives;
	private dfLabel m_labelTime;
	private dfSprite m_spriteHeart;
	private LivesSystem m_livesSystem;
	private Action m_onBuyClosed;

	void Start()
	{
		m_panel = GetComponent<dfPanel>();
		m_labelLives = m_panel.Find<dfLabel>(LabelLives);
		m_labelTime = m_panel.Find<dfLabel>(LabelTime);
		m_spriteHeart = m_panel.Find<dfSprite>(SpriteHeart);

		m_livesSystem = CommonSpace.instance.livesSystem;
		m_livesSystem.LivesChanged += OnLivesChanged;
		m_livesSystem.LivesAdded += OnLivesAdded;
		OnLivesChanged(m_livesSystem.GetLivesSystemEvent());
	}

	void OnDestroy()
	{
		if (m_livesSystem != null) {
			m_livesSystem.LivesChanged -= OnLivesChanged;
			m_livesSystem.LivesAdded -= OnLivesAdded;
		}
	}

	/// <summary>
	/// The timer reads m:ss while a life grows and is empty otherwise; a due time already passed
	/// reads 0:00 until the next tick adds the life.
	/// </summary>
	private void OnLivesChanged(LivesSystemEvent e)
	{
		m_labelLives.Text = e.lives.ToString();
		if (e.isGrowing) {
			int seconds = Mathf.Max(0, e.secondsLast);
			m_labelTime.Text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
		} else {
			m_labelTime.Text = string.Empty;
		}
	}

	private void OnLivesAdded(LivesSystemEvent e)
	{
		OnLivesChanged(e);
		if (!LeanTween.isTweening(m_spriteHeart.gameObject)) {
			LeanTween.scale(m_spriteHeart.gameObject, m_spriteHeart.transform.localScale * 1.5f, 1f).setEase(LeanTweenType.punch);
		}
	}

	/// <summary>
	/// Opens the purchase of LIVES_TO_BUY lives unless a fade or another dialog is on screen, and
	/// returns whether it opened. onClose runs once when the dialog closes, bought or not.
	/// </summary>
	public bool ShowBuyDialogOnMap(bool isAutoLives, Action onClose)
	{
		if (MenuController.instance.IsNotAllowDialog()) {
			return false;
		}
		m_onBuyClosed = onClose;
		DFBuy dfBuy = MenuController.instance.dfBuy.GetComponent<DFBuy>();
		dfBuy.SetBuyType(true, isAutoLives, false, InventoryType.Bomb, LIVES_TO_BUY, OnBuyLives);
		dfBuy.Show();
		return true;
	}

	private void OnBuyLives(bool success, int count)
	{
		if (success) {
			m_livesSystem.AddBoughtLife(count);
		}
		if (m_onBuyClosed != null) {
			Action onClose = m_onBuyClosed;
			m_onBuyClosed = null;
			onClose();
		}
	}
}
