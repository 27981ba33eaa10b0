/*
 * Drives a gift popup. Init fills the title, description, number and sprite for an inventory item
 * and stores a close callback, and showing the panel then fades it in through the visibility
 * handler. Either button or OnKeyEscape calls Hide, which fades the panel out. When that fade
 * ends, Hide hides the panel and runs the stored callback once. InitComponents looks up the child
 * controls and wires events only on its first call, and Init and the visibility handler both call
 * it, so either can come first.
 */
using System;
using UnityEngine;

public class DFRegularGift : MonoBehaviour
{
    private const string LabelName = "LabelName";
    private const string LabelGiftNum = "LabelGiftNum";
        
    private InventoryType m_gift;
    private int m_giftNum;
    
    private dfPanel m_panel;
    private dfPanel m_window;
    private dfButton m_buttonCancel;
    private dfButton m_buttonOk;
    private dfLabel m_labelTitle;
    private dfLabel m_labelDesc;
    private dfLabel m_labelGiftNum;
    private dfSprite m_giftSprite;
    private dfSprite m_spriteLight;

    private bool m_isClosing;
    private bool m_isInitialized;
    private Action m_onCloseCallback;

    private void InitComponents()
    {    
        // This guard keeps the Click and IsVisibleChanged handlers from being subscribed twice.
        if (m_isInitialized)
        {
            return;
        }
        m_isInitialized = true;           
        m_panel = GetComponent<dfPanel>();
        m_window = m_panel.Find<dfPanel>("WindowRegularGift");
        m_buttonCancel = m_window.Find<dfButton>("ButtonCancel");
        m_buttonOk = m_window.Find<dfButton>("ButtonOk");
        m_labelTitle = m_window.Find<dfLabel>("LabelTitle");
        m_labelDesc = m_window.Find<dfLabel>("LabelDesc");
        m_labelGiftNum = m_window.Find<dfLabel>(LabelGiftNum);
        m_giftSprite = m_window.Find<dfSprite>("SpriteGift");
        m_spriteLight = m_window.Find<dfSprite>("SpriteLight");
        m_buttonCancel.Click += OnButtonCloseClick;
        m_buttonOk.Click += OnButtonCloseClick;
        m_panel.IsVisibleChanged += HandleIsVisibleChanged;
        Translations translations = CommonSpace.instance.translations;       
        m_buttonOk.Text = translations.Get("RG_OK");
        m_window.Find<dfLabel>(LabelName).Text = translations.Get("RG_GIFT");       
    }

    private void HandleIsVisibleChanged(dfControl control, bool value)
    {
        InitComponents();
        if (value)
        {
            FadeIn();
            m_panel.BringToFront();
            CommonSpace.instance.audioSound.Click();            
        }
        // On the game screen, avatar popups are hidden while this popup is visible and shown again
        // when it hides.
        if (MenuController.instance.isGameScreen)
        {
            CommonSpace.instance.gameController.ShowPopupAvatars(!value);
        }
        Helper.DFRotateLight(m_spriteLight, value);        
    }

    private void OnButtonCloseClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        Hide();
    }

    public void OnKeyEscape()
    {
        Hide();
    }

    private void FadeIn()
    {
        // Opacity is set to zero before Show so the panel does not flash at full opacity before
        // the 0.3 second tween starts.
        m_panel.Opacity = 0f;
        m_panel.Show();
        LeanTween.value(gameObject, Helper.DFUpdateOpacity, 0f, 1f, 0.3f).setOnUpdateParam(m_panel);
    }

    public void Hide()
    {        
        // Repeated presses during the fade, or a call while already hidden, return early, so the
        // callback cannot run twice.
        if (m_isClosing || !m_panel.IsVisible)
        {
            return;
        }

        CommonSpace.instance.audioSound.Click();
        m_isClosing = true;
        // Stops a fade-in still in progress so the two opacity tweens do not fight.
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, Helper.DFUpdateOpacity, 1f, 0f, 0.5f).setOnUpdateParam(m_panel).setOnComplete(x =>
        {
            m_panel.IsVisible = false;
            m_isClosing = false;
            Action callback = m_onCloseCallback;
            if(callback != null)
            {
                // Cleared before running so a later close without a new Init grants nothing more.
                m_onCloseCallback = null;
                callback();
            }
        });
    }

    public void Init(InventoryType gift, int giftNum, Action onCloseCallback)
    {    
        InitComponents();
        m_gift = gift;
        m_giftNum = giftNum;
        m_onCloseCallback = onCloseCallback;
        ShowGift();
    }

    private void ShowGift()
    {    
        m_labelTitle.Text = CommonSpace.instance.goods.GetBoosterName(m_gift);
        m_labelDesc.Text = CommonSpace.instance.goods.GetBoosterDesc(m_gift);
        // The number appears as "#n" only in the full version and only for positive counts: 3
        // gives "#3", and 0 gives an empty label.
        m_labelGiftNum.Text = Settings.isFullVersion && m_giftNum > 0 ? "#" + m_giftNum.ToString() : string.Empty;
		m_giftSprite.SpriteName = CommonSpace.instance.goods.GetBoosterSpriteName(m_gift);        
    }
}
