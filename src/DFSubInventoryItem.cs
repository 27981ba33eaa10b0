/*
 * Shows one inventory type's sprite inside a panel and passes clicks on it to clickHandler as that
 * type. Init finds the child sprite on first use, so the setter and Effect work whatever order
 * they are called in; Effect plays a delayed, punch-eased size pulse on the sprite.
 */
using UnityEngine;

public class DFSubInventoryItem : MonoBehaviour
{
    const string SriteImage = "Sprite";
    InventoryType m_inventoryType;

    dfPanel m_panel;
    dfSprite m_sprite;

    Vector2 m_panelSize;
    Vector2 m_spriteSize;

    public event SubInventoryItemClickHandler clickHandler;

    public delegate void SubInventoryItemClickHandler(InventoryType type);

    void OnClick(dfControl control, dfMouseEventArgs args)
    {
        // Marks the mouse event as used before listeners run.
        args.Use();
        if(clickHandler != null)
        {
            clickHandler(m_inventoryType);
        }
    }

    void Init()
    {
        // m_panel doubles as the done-once flag for lookup and size capture.
        if(m_panel == null)
        {
            m_panel = GetComponent<dfPanel>();
            m_sprite = m_panel.Find<dfSprite>(SriteImage);

            m_panelSize = m_panel.Size;
            m_spriteSize = m_sprite.Size;
        }    
    }

    public InventoryType inventoryType
    {
        set
        {
            m_inventoryType = value;
            Init();
            m_sprite.SpriteName = ShopEvents.GetSpriteName(value, true);
        }
        get
        {
            return m_inventoryType;
        }
    }
    
    public void Effect(float delay, float delta, float time)
    {
        Init();

        // Punch easing pushes the size toward Size * delta and springs back to the starting size.
        LeanTween.value(m_sprite.gameObject, UpdateSize, m_sprite.Size, m_sprite.Size * delta, time)
            .setDelay(delay)
            .setEase(LeanTweenType.punch);
    }

    void UpdateSize(Vector3 value)
    {
        m_sprite.Size = value;
    }

}
