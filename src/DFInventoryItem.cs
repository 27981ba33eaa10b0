/*
 * Displays one inventory slot on a dfPanel: an item image, a count label, a buy sprite and a lock
 * sprite. Setting inventoryType looks up the child controls once and picks the image. After that,
 * count and unlocked decide which overlays show, and a rise in count on a visible panel pulses the
 * image.
 */
using UnityEngine;

public class DFInventoryItem : MonoBehaviour 
{
	const string SpriteImage = "Sprite";
	const string Lock = "Lock";
	const string LabelCount = "LabelCount";
	const string SpriteBuy = "SpriteBuy";
	
	public delegate void InventoryItemClickHandler(InventoryType type);
	public event InventoryItemClickHandler clickHandler;
	
	InventoryType m_inventoryType;
	int m_count;
	bool m_isUnlocked;
	
	dfPanel m_panel;
	dfLabel m_labelCount;
	dfSprite m_spriteImage;
	dfSprite m_lock;
	dfSprite m_spriteBuy;
	Vector2 m_size;
	
	
	// Handlers
	
	void OnClick(dfControl control, dfMouseEventArgs args)
	{
		// Marks the mouse event as used, then passes listeners only the stored inventory type.
		args.Use();
		
		if (clickHandler != null)
		{
			clickHandler(m_inventoryType);
		}
	}
	
	// Properties
	
	public InventoryType inventoryType
	{
		set
		{
			m_inventoryType = value;
			Init();
			m_panel.Find<dfSprite>(SpriteImage).SpriteName = ShopEvents.GetSpriteName(value, true);
		}
		
		get { return m_inventoryType; }
	}
	
	public int count
	{
		set
		{
			// Only a changed value reaches UpdateCount, so setting 0 on a fresh slot, whose count
			// starts at 0, does nothing.
			if (value != m_count)
			{
				UpdateCount(value);
			}
		}
		
		get { return m_count; }
	}
	
	public bool unlocked
	{
		set
		{
			UpdateLock(value);
		}
	}
	
	// Methods
	
	void Init()
	{
		// Child lookups run only once, and a slot starts unlocked.
		if (m_panel == null)
		{
			m_isUnlocked = true;
			
			m_panel = GetComponent<dfPanel>();
			
			m_labelCount = m_panel.Find<dfLabel>(LabelCount);
			m_labelCount.Text = string.Empty;
			
			m_spriteBuy = m_panel.Find<dfSprite>(SpriteBuy);
			
			m_spriteImage = m_panel.Find<dfSprite>(SpriteImage);
			
			m_lock = m_panel.Find<dfSprite>(Lock);
			
			m_size = m_spriteImage.Size;
		}
	}
	
	void UpdateLock(bool unlocked)
	{		
		m_isUnlocked = unlocked;
		
		UpdateVisibility();
	}
	
	/// <summary>
	/// A locked slot shows only the lock. An unlocked slot shows the buy sprite at a count of zero
	/// or below, and the count label above zero.
	/// </summary>
	void UpdateVisibility()
	{
		m_lock.IsVisible = !m_isUnlocked;
		
		m_spriteBuy.IsVisible = m_count <= 0 && m_isUnlocked;
		
		m_labelCount.IsVisible = m_count > 0 && m_isUnlocked;
	}
	
	void UpdateCount(int count)
	{
		int prevCount = m_count;
		
		m_count = count;
		
		Init();
		
		UpdateVisibility();
		
		if (m_count > 0)
		{
			m_labelCount.Text = m_count.ToString();
		}
		else
		{
			m_labelCount.Text = string.Empty;
		}	
		
		// Only an increase pulses: going from 2 to 5 tweens, but going from 5 to 2 does not.
		if (m_count > prevCount)
		{
			if (m_panel.IsVisible)
			{
				EffectRaised();
			}
		}
	}
	
	void EffectRaised()
	{
		LeanTween.value(m_panel.gameObject,UpdateSize, 1, 1.5f, 1f).setEase(LeanTweenType.punch);
	}
	
	/// <summary>
	/// m_size is the size captured in Init, so every step scales from the original and repeated
	/// pulses do not compound.
	/// </summary>
	void UpdateSize(float value)
	{
		m_spriteImage.Size = m_size * value;
	}
}
