/*
 * Modal purchase dialog for lives or a booster. The caller calls SetBuyType to fill the image,
 * count, title and description and to store a callback, then calls Show. Becoming visible fades
 * the panel in and starts the light rotation. Full-version builds complete the buy at once; other
 * builds run a Buy purchase. On success the callback gets (true, count), analytics are sent and
 * the dialog fades out. Hide fires a still-pending callback, so a cancel reports (false, count).
 * The callback is cleared after its first call, so it runs once per SetBuyType.
 */
using UnityEngine;

public class DFBuy : MonoBehaviour
{
    public delegate void OnBoughtDelegate(bool success, int count);

    private const string WindowBuy = "WindowBuy";
    private const string ButtonBuy = "ButtonBuy";
    private const string ButtonCancel = "ButtonCancel";
    private const string LabelText = "LabelText";
    private const string LabelTitle = "LabelTitle";
    private const string LabelDesc = "LabelDesc";
    private const string SpriteImage = "Sprite";
    private const string SpriteLight = "SpriteLight";
    private const string LabelName = "LabelName";

	private dfPanel     m_panel;
    private dfPanel     m_windowBuy;
    private dfButton    m_buttonBuy;
    private dfButton    m_buttonCancel;
	private dfLabel     m_labelText;
	private dfLabel     m_labelTitle;
	private dfLabel     m_labelDesc;
    private dfSprite    m_spriteImage;
    private dfSprite     m_spriteLight;
    /// <summary>
    /// Blocks a second Hide while the fade-out tween is still running.
    /// </summary>
    private bool        m_isClosing;
    /// <summary>
    /// Set on the first Init and never reset, so lookups and event subscriptions happen once,
    /// whether Init is reached from SetBuyType or from the visibility handler.
    /// </summary>
    private bool        m_isInitializing;
    private bool        m_isBuyLives;
    private bool        m_isBuyInventory;
    private InventoryType m_inventoryType;
    private int              m_count;
    
    private OnBoughtDelegate m_onBoughtCallback;
    /// <summary>
    /// Reset on each SetBuyType and each time the panel appears; only OnBuyComplete sets it to
    /// true.
    /// </summary>
    private bool               m_isBuySuccessfull;

    public InventoryType inventoryType { get { return m_inventoryType; } }

    private void Init()
	{
        if (m_isInitializing) return;
        m_isInitializing = true;
		m_panel = GetComponent<dfPanel>();
        m_windowBuy = m_panel.Find<dfPanel>(WindowBuy);
        m_buttonBuy = m_windowBuy.Find<dfButton>(ButtonBuy);
        m_buttonCancel = m_windowBuy.Find<dfButton>(ButtonCancel);
        m_labelText = m_windowBuy.Find<dfLabel>(LabelText);
        m_labelTitle = m_windowBuy.Find<dfLabel>(LabelTitle);
        m_labelDesc = m_windowBuy.Find<dfLabel>(LabelDesc);
        m_spriteImage = m_windowBuy.Find<dfSprite>(SpriteImage);
        m_spriteLight = m_windowBuy.Find<dfSprite>(SpriteLight);
		
		m_buttonBuy.Click += OnButtonBuyClick;
		m_buttonCancel.Click += OnButtonCancelClick;

        m_panel.IsVisibleChanged += HandleIsVisibleChanged;

        Translations translations = CommonSpace.instance.translations;
        m_buttonBuy.Text = translations.Get("B_BUTTON");
        m_windowBuy.Find<dfLabel>(LabelName).Text = translations.Get("B_TITLE");
	}
	
	private void OnButtonCancelClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
        Hide();
	}
	
	private void OnButtonBuyClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
        Buy();
	}
	private void HandleIsVisibleChanged(dfControl control, bool value)
	{
		if(value)
		{
            m_isBuySuccessfull = false;

            Init();
            m_panel.BringToFront();
            FadeIn();
            Helper.DFRotateLight(m_spriteLight, true);
		}
        else
        {
            Helper.DFRotateLight(m_spriteLight, false);
        }
	}

    /// <summary>
    /// Init runs here because this can be called before the panel has ever been shown. isAutoLives
    /// only selects the name and description variant. count is shown in the text label and passed
    /// back to the callback.
    /// </summary>
    public void SetBuyType(bool isLives, bool isAutoLives, bool isInventory, InventoryType inventoryType, int count, OnBoughtDelegate callback)
    {
        m_isBuySuccessfull = false;
        m_isBuyLives = isLives;
        m_isBuyInventory = isInventory;
        m_inventoryType = inventoryType;
        m_onBoughtCallback = callback;
        m_count = count;

        Init();

        m_spriteImage.SpriteName = GetSpriteName();
        m_labelText.Text = string.Format("{0}", m_count);
        // Only argument {1}, the item name, appears in the title.
        m_labelTitle.Text = string.Format("{1}", m_count, m_isBuyLives ? GetLivesName(isAutoLives) : GetInventoryName());
        m_labelDesc.Text = m_isBuyLives ? GetLivesText(isAutoLives) : GetInventoryText();
    }
    /// <summary>
    /// Lives take precedence over inventory. When neither flag is set, the sprite name is empty.
    /// </summary>
    private string GetSpriteName() 
    {
        Goods goods = CommonSpace.instance.goods;
        if (m_isBuyLives)
        {
            return goods.GetLifeSpriteName();
        }
        else if (m_isBuyInventory)
        {
            return goods.GetBoosterSpriteName(m_inventoryType);
        }
        return string.Empty;
    }
    private string GetLivesName(bool isAutoLives)
    {
        return CommonSpace.instance.goods.GetLifeName(isAutoLives);
    }
    private string GetLivesText(bool isAutoLives)
    {
        return CommonSpace.instance.goods.GetLifeDesc(isAutoLives);
    }
    private string GetInventoryName()
    {
        return CommonSpace.instance.goods.GetBoosterName(m_inventoryType);
    }
    private string GetInventoryText()
    {
        return CommonSpace.instance.goods.GetBoosterDesc(m_inventoryType);
    }

    private void Buy()
    {
        if (Settings.isFullVersion)
        {
            // Full-version builds skip the store and report success immediately.
            OnBuyComplete(true);
            return;
        }
        Buy buy = new Buy();
        buy.Execute(m_isBuyLives, m_inventoryType, false, OnBuyComplete);
    }
    private void ExecuteOnBoughtCallback()
    {
        if (m_onBoughtCallback != null)
        {
            m_onBoughtCallback(m_isBuySuccessfull, m_count);
            m_onBoughtCallback = null;
        }
    }
    /// <summary>
    /// On failure the dialog stays open and the callback is kept, so the user can retry. Cancelling
    /// later reports false through Hide.
    /// </summary>
    private void OnBuyComplete(bool success)
    {
        m_isBuySuccessfull = success;
        if (m_isBuySuccessfull)
        {
            ExecuteOnBoughtCallback();
            BackOffice();
            Hide();
        }
    }
	public void OnKeyEscape()
    {
        Hide();
    }

    private void FadeIn()
    {
        LeanTween.value(this.gameObject, Helper.DFUpdateOpacity, 0.0f, 1.0f, 0.5f)
            .setOnUpdateParam(m_panel);
    }

    public void Show()
    {
        CommonSpace.instance.audioSound.Click();
        m_panel.Show();
    }
    public void Hide()
    {
        // Returns if a fade-out is running, if Init never ran, or if the panel is already hidden.
        if (m_isClosing || m_panel == null || ! m_panel.IsVisible) return;

        ExecuteOnBoughtCallback();

        CommonSpace.instance.audioSound.Click();
        m_isClosing = true;
        // Stops a fade-in still in progress so two tweens don't both drive the panel opacity.
        LeanTween.cancel(this.gameObject);
        LeanTween.value(this.gameObject, Helper.DFUpdateOpacity, 1.0f, 0.0f, 0.2f)
            .setOnUpdateParam(m_panel)
            .setOnComplete((o) => 
            {
                // The panel is really hidden, and Hide can run again, only after the 0.2 s fade
                // completes.
                m_panel.IsVisible = false;
                m_isClosing = false;
            });
    }

    /// <summary>
    /// Player builds only. The level comes from the game controller or the map model, and a level
    /// of 0 or below sends nothing. Exceptions are logged, not thrown, so the caller's Hide still
    /// runs.
    /// </summary>
    private void BackOffice()
    {
        if (Settings.isPlayerVersion)
        {
            try
            {
                int levelNum = 0;
                if (MenuController.instance.isGameScreen)
                {
                    levelNum = CommonSpace.instance.gameController.levelNum;
                }
                else if (MenuController.instance.isMapScreen)
                {
                    levelNum = CommonSpace.instance.mapModel.GetCurrentLevelNum();
                }
                if (levelNum <= 0) return;
                CommonSpace.instance.backOffice.GameAnalytics(
                    m_isBuyLives ? GameState.BUY_LIFE : GameState.BUY_INVENTORY, 
                    levelNum, (int)m_inventoryType, 0, 0.0f, false, false);
                TrackerAdX.instance.Sale();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
