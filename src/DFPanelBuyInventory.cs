/*
 * Runs a modal popup that confirms buying an inventory item. Start hides the panel and wires the
 * buttons. When the panel becomes visible, it sets the game state to buying, fills the image and
 * title, pushes itself as modal and fades in. Buy or Cancel fade it out, and only when that fade
 * completes is the item cleared, the modal popped and the state returned to idle.
 */
using UnityEngine;

public class DFPanelBuyInventory : MonoBehaviour {
	
	const string ButtonBuy = "ButtonBuy";
	const string ButtonCancel = "ButtonCancel";
	const string SpriteImage = "Sprite";
	const string LabelTitle = "LabelTitle";
	
	dfPanel m_panel;
	dfButton m_buttonBuy;
	dfButton m_buttonCancel;
	dfSprite m_sprite;
	dfLabel m_labelTitle;
	
	InventoryItem m_inventoryItem;
	
	bool m_isClosing;
	bool m_isImageShown;
	
	void Start () {
		m_panel = GetComponent<dfPanel>();
		m_buttonBuy = m_panel.Find<dfButton>(ButtonBuy);
		m_buttonCancel = m_panel.Find<dfButton>(ButtonCancel);
		m_sprite = m_panel.Find<dfSprite>(SpriteImage);
		m_labelTitle = m_panel.Find<dfLabel>(LabelTitle);
		
		m_panel.Hide();
		
		m_buttonBuy.Click += BuyHandleClick;
		m_buttonCancel.Click += CancelHandleClick;
		
		m_panel.IsVisibleChanged += new PropertyChangedEventHandler<bool>(HandleIsVisibleChanged);	
	}
	
	void HandleIsVisibleChanged (dfControl control, bool value)
	{	
		if(value)
		{
			CommonSpace.instance.gameController.state = GameState.PLAYER_BUYING_INVENTORY;
			
			ShowImage();
			dfGUIManager.PushModal(m_panel);
			FadeIn();
		}
	}
	
	/// <summary>
	/// Hide only starts the fade and m_inventoryItem is cleared in its completion, so the item is
	/// still set here; each purchase adds 3 of its type.
	/// </summary>
	void BuyHandleClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		Hide();
		if(m_inventoryItem != null)
		{
			Inventory.instance.AddAndSave(m_inventoryItem.type, 3, true);
		}
	}
	
	void CancelHandleClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		Hide();
	}
	
	public InventoryItem inventoryItem
	{
		set
		{
			m_inventoryItem = value;
			ShowImage();
		}
	}
	
	void FadeIn()
	{
		LeanTween.value(gameObject, UpdateOpacity, 0, 1, 0.5f);
	}
	
	public void Hide()
	{
		if(m_isClosing) return;
		// m_isClosing blocks a second fade while one is running, and a hidden panel needs no
		// closing.
		if(!m_panel.IsVisible) return;
		
		m_isClosing = true;
		
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, UpdateOpacity, 1, 0, 0.5f).setOnComplete(delegate(object x) {
				
			m_panel.IsVisible = false;
			// Opacity goes back to 1 once hidden; FadeIn still starts from 0 on the next show.
			m_panel.Opacity = 1;
			m_inventoryItem = null;
			m_isImageShown = false;
			dfGUIManager.PopModal();
			m_isClosing = false;
			// Returns to idle only if the state is still buying when the fade ends.
			if(CommonSpace.instance.gameController.state == GameState.PLAYER_BUYING_INVENTORY)
			{
				CommonSpace.instance.gameController.state = GameState.PLAYER_IDLE_START;
			}
		});
	}
	
	void UpdateOpacity(float value)
	{
		m_panel.Opacity = value;
	}
	
	void ShowImage()
	{
		// The item may be set before or after the panel shows, so both paths call this. The flag
		// allows one fill per showing and is cleared on close.
		if(m_isImageShown) return;
		if(m_inventoryItem != null)
		{
			m_isImageShown = true;
			m_sprite.SpriteName = ShopEvents.GetSpriteName(m_inventoryItem.type, false);
			m_labelTitle.Text = m_inventoryItem.label;
		}
	}
}
