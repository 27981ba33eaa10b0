/*
 * Drives the in-game inventory bar: a scrolling row with one control per inventory type, a
 * sub-inventory popup for types that have hidden sub-items, a "selected item" panel that replaces
 * the row while something is chosen, and a fading info label. Start caches child controls by name
 * and subscribes to the Inventory singleton's events. OnStartLevel then builds the row through
 * FillInventory and orders it through ResortInventory. Clicks on item controls reach
 * OnInventoryClick or OnSubInventoryClick, which open the buy dialog, toggle the popup, or select
 * through Inventory.instance and the game controller. Count changes that arrive while the panel is
 * hidden only set m_isNeedResort, and that pending refresh runs when the panel is shown again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DFPanelInventory : MonoBehaviour
{
    /// <summary>
    /// Exposed unchanged through the inventoryPadding property.
    /// </summary>
    private const int SCROLL_PANEL_PADDING_TOP = 0;
    /// <summary>
    /// Child names passed to Find in Start; each must match a control in the hierarchy, because the
    /// results are dereferenced without null checks.
    /// </summary>
    private const string PanelSelectedInventory = "PanelSelectedInventory";
    private const string PanelSubInventory = "PanelSubInventory";
    private const string Scrollbar = "Scrollbar";
    private const string ScrollPanelInventory = "ScrollPanelInventory";
    private const string ButtonSelectedInventory = "Button";
    private const string SpriteSelectedInventory = "Sprite";
    private const string LabelSelectedInventory = "LabelCount";
    private const string LabelInventoryInfo = "LabelInventoryInfo";

    /// <summary>
    /// The GetComponent results are used unchecked, so inventoryItemPrefab must carry
    /// DFInventoryItem and subInventoryItemPrefab must carry DFSubInventoryItem.
    /// </summary>
    public GameObject inventoryItemPrefab, subInventoryItemPrefab;

    private dfPanel m_panel;
    private DFGameEvents m_gameEvents;
    private dfPanel m_panelSubInventory;
    private dfScrollbar m_scrollbar;
    private dfScrollPanel m_scrollPanelInventory;
    private dfPanel m_panelSelectedInventory;
    private dfButton m_buttonSelectedInventory;
    private dfSprite m_spriteSelectedInventory;
    private dfLabel m_labelSelectedInventory;
    private dfLabel m_labelInfo;
    /// <summary>
    /// Filled together in FillInventory in the same order. The map is indexed directly by
    /// ResortInventory, ScrollTo, GetViewportPos and the tutorial arrow, so any type skipped at
    /// fill time (Reducer in a small chain) has no entry.
    /// </summary>
    private IList<dfControl> m_inventoryItems;
    private IDictionary<InventoryType, dfControl> m_inventoryTypeItemMap;
    /// <summary>
    /// Holds every sub-item control created once in FillSubInventory, including those
    /// UpdateSubInventoryCount has detached, so they can be attached again later.
    /// </summary>
    private IList<dfControl> m_subInventoryItems;
    /// <summary>
    /// Set when counts or locks change while the panel is hidden; ResortInventory and
    /// OnInventoryCountChanged clear it.
    /// </summary>
    private bool m_isNeedResort;
    /// <summary>
    /// Resting size and position captured once; UpdateSize and UpdatePosition scale or offset from
    /// these, so repeated tweens never compound.
    /// </summary>
    private Vector2 m_panelSelectedSize;
    private Vector2 m_panelSubInventoryPosition;
    /// <summary>
    /// Null means no tutorial target; when set, it limits which clicks are accepted during the
    /// tutorial and where the arrow points.
    /// </summary>
    private InventoryType? m_tutorialInventoryType;
    /// <summary>
    /// Row control the tutorial arrow is tracking; the scroll handler keeps the arrow on it while
    /// this is non-null.
    /// </summary>
    private dfControl m_visibleInventory;
    private bool m_isScrollReturned;

    private void Start()
    {
        m_panel = GetComponent<dfPanel>();
        // The parent control must carry DFGameEvents; it opens the buy dialog for items with zero
        // count.
        m_gameEvents = m_panel.Parent.GetComponent<DFGameEvents>();
        m_panelSubInventory = m_panel.Find<dfPanel>(PanelSubInventory);
        m_scrollbar = m_panel.Find<dfScrollbar>(Scrollbar);
        m_scrollPanelInventory = m_panel.Find<dfScrollPanel>(ScrollPanelInventory);
        m_panelSelectedInventory = m_panel.Find<dfPanel>(PanelSelectedInventory);
        // Provisional only: FillSubInventory overwrites it after FitToContents resizes the popup.
        m_panelSubInventoryPosition = m_panelSubInventory.RelativePosition;
        // Read before any punch tween runs, so it is the unscaled size.
        m_panelSelectedSize = m_panelSelectedInventory.Size;
        m_buttonSelectedInventory = m_panelSelectedInventory.Find<dfButton>(ButtonSelectedInventory);
        m_spriteSelectedInventory = m_buttonSelectedInventory.Find<dfSprite>(SpriteSelectedInventory);
        m_labelSelectedInventory = m_panelSelectedInventory.Find<dfLabel>(LabelSelectedInventory);
        m_labelInfo = m_panel.Find<dfLabel>(LabelInventoryInfo);
        // The label starts empty and transparent; ShowSelectedInventory fills it and ShowInfo
        // fades it in.
        m_labelInfo.Text = string.Empty;
        m_labelInfo.Opacity = 0;

        m_buttonSelectedInventory.Click += OnSelectedInventoryClick;
        m_panelSubInventory.IsVisible = false;
        m_panelSelectedInventory.IsVisible = false;
        // Builds one sub-item per hidden type up front; UpdateSubInventoryCount later decides how
        // many stay attached.
        FillSubInventory();
        Inventory.instance.SelectionCleared += OnInventorySelectionCleared;
        Inventory.instance.CountChanged += OnInventoryCountChanged;
        Inventory.instance.AllCountsChanged += OnInventoryAllCountsChanged;
        m_panel.IsVisibleChanged += HandleIsVisibleChanged;
        m_scrollPanelInventory.ScrollPositionChanged += HandleScrollPositionChanged;
    }

    /// <summary>
    /// While a tutorial target is tracked, each scroll change schedules a call 0.1 s later that
    /// scrolls the target back into view and moves the arrow to its new absolute position. Any
    /// exception inside that delayed call is caught and discarded.
    /// </summary>
    private void HandleScrollPositionChanged(dfControl control, Vector2 value)
    {
        if (m_visibleInventory != null) {
            LeanTween.delayedCall(0.1f,() => {
                try{
                    m_scrollPanelInventory.ScrollIntoView(m_visibleInventory);
                    AddArrowToInventoryControl(m_visibleInventory);
                } catch {}
            });
        } 
    }

    private void HandleIsVisibleChanged(dfControl control, bool value)
    {
        // value is true when the panel becomes visible; only then is the deferred refresh run.
        if (value && m_isNeedResort)
        {
            UpdateAllCounts();
            ResortInventory();
        }
    }

    private void OnInventoryClick(InventoryType type)
    {
        // Checks run in this order: tutorial gate, help mode, level lock, then the count. In the
        // tutorial a click is accepted only on the tutorial type or on its parent, and only while
        // the popup is closed. For example, if the target is a hidden sub-type whose parent is P,
        // clicking P passes the gate.
        if (CommonSpace.instance.gameController.isTutorial) 
        {
            if (m_tutorialInventoryType == null || (type != m_tutorialInventoryType && type != Inventory.instance.GetParentType(m_tutorialInventoryType.Value)) || m_panelSubInventory.IsVisible)
            {
                return;
            }
        }

        if (IsShowHelp(type)) return;

        if (!Inventory.instance.IsUnlocked(CommonSpace.instance.gameController.levelNum, type)) return;

        int count = Inventory.instance.CountOf(type);

        // An empty item cannot be selected, so the popup closes and the buy dialog opens for it.
        if (count <= 0)
        {
            HidePanelSubInventory();
            m_gameEvents.ShowBuyInventory(Inventory.instance.Get(type));
        }
        else if (Inventory.instance.Get(type).subInventoryItems != null)
        {
            // Items with sub-items toggle the popup and preview themselves with the soft fade;
            // nothing is selected in Inventory yet, although the row is still hidden.
            ShowHideSubInventory();
            ShowSelectedInventory(type, type, false);
        }
        else
        {
            // A plain item with stock is selected directly.
            HidePanelSubInventory();
            SelectInventory(type);  
        }
    }

    private void OnSubInventoryClick(InventoryType type)
    {
        // During the tutorial only the exact tutorial sub-type is accepted. SelectInventory maps
        // the sub-type to its parent.
        if (CommonSpace.instance.gameController.isTutorial && (m_tutorialInventoryType == null || type != m_tutorialInventoryType)) return;

        if (IsShowHelp(type)) return;
        HidePanelSubInventory();
        SelectInventory(type);
    }

    /// <summary>
    /// Clicking the selected panel cancels the selection. It is ignored in the tutorial and while
    /// an item is being moved, and in help mode it shows help instead.
    /// </summary>
    private void OnSelectedInventoryClick(dfControl c, dfMouseEventArgs args)
    {
        if (CommonSpace.instance.gameController.isTutorial) return;
        
        if (Inventory.instance.selected.HasValue)
        {
            if (IsShowHelp(Inventory.instance.selected.Value)) return;
        }

        if (CommonSpace.instance.gameController.state == GameState.INVENTORY_MOVING) return;

        if (Inventory.instance.selected.HasValue)
        {
            // The type is captured before ClearSelection so the controller is still told which
            // item was deselected.
            InventoryType type = Inventory.instance.selected.Value;
            Inventory.instance.ClearSelection();
            CommonSpace.instance.gameController.OnDeselectInventory(type);
        }

        HideSelectedInventory();
        HidePanelSubInventory();
    }

    /// <summary>
    /// Raised by Inventory when the selection is cleared elsewhere; it does the same UI teardown
    /// without notifying the controller again.
    /// </summary>
    private void OnInventorySelectionCleared()
    {
        HideSelectedInventory();
        HidePanelSubInventory();
    }

    private void OnInventoryCountChanged(InventoryItem item)
    {
        // While hidden, only the deferred flag is set; UpdateAllCounts and ResortInventory run
        // later from HandleIsVisibleChanged.
        if (!m_panel.IsVisible)
        {
            m_isNeedResort = true;
            return;
        }

        dfControl c = null;
        DFInventoryItem d = null;

        // Linear scan by type; the first matching control wins.
        foreach (dfControl itemCanvas in m_inventoryItems)
        {
            DFInventoryItem itemScript = itemCanvas.GetComponent<DFInventoryItem>();

            if (itemScript.inventoryType == item.type)
            {
                c = itemCanvas;
                d = itemScript;
                break;
            }
        }

        if (d != null)
        {
            // Resorting is needed only when the count crosses zero: 0→3 or 2→0 resorts, while 2→5
            // just updates the number.
            bool needResort = (d.count == 0 && item.count > 0) || (d.count > 0 && item.count == 0);
            d.count = item.count;

            if (needResort)
            {
                ResortInventory();
            }

            if (m_scrollPanelInventory.IsVisible && item.count > 0)
            {
                m_scrollPanelInventory.ScrollIntoView(c);
            }
        }

        m_isNeedResort = false;
    }

    private void OnInventoryAllCountsChanged()
    {
        if (m_panel.IsVisible)
        {
            UpdateAllCounts();
            ResortInventory();
        }
        else 
        {
            m_isNeedResort = true;
        }
    }

    /// <summary>
    /// Spreads item spacing so the row fills the panel width. Example: panel 500 and item 80 give 6
    /// per line, restWidth 500 % 80 + 40 = 60, and divider 5, so padding is 12. With 4 items the
    /// content is 4·92−12 = 356 &lt; 500, so the scroll panel becomes 356 wide at x = (500−356)/2 =
    /// 72. With 10 items it is 908, so the full width is used at x = 0.
    /// </summary>
    private void SetScrollPadding()
    {
        int panelWidth = (int)m_panel.Width;
        // Reads the first item, so the row must hold at least one control when this runs.
        int itemWidth = (int)m_inventoryItems[0].Width;
        int itemCountInLine = panelWidth / itemWidth;
        int restWidth = panelWidth % itemWidth + itemWidth / 2;
        int divider = itemCountInLine - 1;

        // Whenever the spacing per gap would fall below one pixel, one item's width is added back
        // to the leftover.
        while ((float)restWidth / (float)(divider) < 1)
        {
            restWidth += itemWidth;
            itemCountInLine--;
        }

        // The FlowPadding property is assigned back after editing so the scroll panel receives the
        // new value.
        RectOffset padding = m_scrollPanelInventory.FlowPadding;
        padding.right = restWidth / divider;
        m_scrollPanelInventory.FlowPadding = padding;

        float contentWith = ((ICollection<dfControl>)m_inventoryItems).Count * (itemWidth + padding.right) - padding.right;
        if (panelWidth > contentWith)
        {
            m_scrollPanelInventory.Width = contentWith;
            Vector2 position = (Vector2)m_scrollPanelInventory.RelativePosition;
            position.x = (m_panel.Width - m_scrollPanelInventory.Width) * 0.5f;
            m_scrollPanelInventory.RelativePosition = position;
        }
        else
        {
            m_scrollPanelInventory.Width = panelWidth;
            Vector2 position = (Vector2)m_scrollPanelInventory.RelativePosition;
            position.x = 0;
            m_scrollPanelInventory.RelativePosition = position;
        }
    }

    private void ClearInventory()
    {
        // Controls are removed from the end because RemoveControl shrinks the collection being
        // indexed; Unity's Destroy removes the objects at the end of the frame.
        m_scrollPanelInventory.SuspendLayout();

        for (int i = m_scrollPanelInventory.Controls.Count - 1; i >= 0; i--)
        {
            dfControl c = m_scrollPanelInventory.Controls[i];
            m_scrollPanelInventory.RemoveControl(m_scrollPanelInventory.Controls[i]);
            Destroy(c.gameObject);
        }

        m_scrollPanelInventory.ResumeLayout();

        // Both collections are null until the first FillInventory, hence the checks.
        if (m_inventoryItems != null)
        {
            ((ICollection<dfControl>)m_inventoryItems).Clear();
        }

        if (m_inventoryTypeItemMap != null)
        {
            ((ICollection<KeyValuePair<InventoryType, dfControl>>)m_inventoryTypeItemMap).Clear();
        }
    }

    /// <summary>
    /// Rebuilds the row for a level, one control per type from GetTypesSorted. In a small chain the
    /// Reducer type is left out. unlocked is set to true here and recomputed by ResortInventory.
    /// Dictionary.Add throws if a type appears twice.
    /// </summary>
    private void FillInventory(int level)
    {
        ClearInventory();

        bool isSmallChain = CommonSpace.instance.gameController.isSmallChain;

        if (m_inventoryItems == null)
        {
            m_inventoryItems = new List<dfControl>();
        }

        if (m_inventoryTypeItemMap == null) 
        {
            m_inventoryTypeItemMap = new Dictionary<InventoryType, dfControl>(); 
        }

        // Layout is suspended so the scroll panel reflows once after all additions, not once per
        // item.
        m_scrollPanelInventory.SuspendLayout();

        foreach (InventoryType type in Inventory.instance.GetTypesSorted(level))
        {
            if (isSmallChain && type == InventoryType.Reducer) continue;

            dfControl itemCanvas = m_scrollPanelInventory.AddPrefab(inventoryItemPrefab);
            var itemScript = itemCanvas.GetComponent<DFInventoryItem>();

            itemScript.inventoryType = type;
            itemScript.count = Inventory.instance.CountOf(type);
            itemScript.unlocked = true;
            itemScript.clickHandler += OnInventoryClick;

            m_inventoryItems.Add(itemCanvas);
            m_inventoryTypeItemMap.Add(type, itemCanvas);
        }

        m_scrollPanelInventory.ResumeLayout();

        // Runs after ResumeLayout because it needs the items' final widths.
        SetScrollPadding();
    }

    private void UpdateAllCounts()
    {
        // Children without DFInventoryItem are skipped; the others take their count from
        // Inventory.
        foreach (dfControl itemCanvas in m_scrollPanelInventory.Controls)
        {
            DFInventoryItem itemScript = itemCanvas.GetComponent<DFInventoryItem>();

            if (itemScript != null)
            {
              itemScript.count = Inventory.instance.CountOf(itemScript.inventoryType);  
            }
        }
    }

    /// <summary>
    /// Walks the sorted types and the panel's Controls together. For each type it advances i past
    /// children without DFInventoryItem, invalidates each child it visits, updates the unlocked
    /// flag of the child at slot i, and writes the type's control into that slot. Example: sorted
    /// [A,B,C] over controls [C,A,B] leaves the slots as A,B,C. Non-item children keep their
    /// positions.
    /// </summary>
    private void ResortInventory()
    {
        bool isSmallChain = CommonSpace.instance.gameController.isSmallChain;
        int levelNum = CommonSpace.instance.gameController.levelNum;
        var controls = m_scrollPanelInventory.Controls;
        int i = 0;

        foreach (InventoryType type in Inventory.instance.GetTypesSorted(levelNum))
        {
            if (isSmallChain && type == InventoryType.Reducer) continue;

            while (i < controls.Count)
            {
                controls[i].Invalidate();

                DFInventoryItem itemScript = controls[i].GetComponent<DFInventoryItem>();

                if (itemScript != null)
                {
                    itemScript.unlocked = Inventory.instance.IsUnlocked(levelNum, itemScript.inventoryType);
                    controls[i] = m_inventoryTypeItemMap[type];
                    i++;
                    break;
                }

                i++;
            }
        }

        // After the slots are reassigned, the layout is reset so the panel reflows in the new
        // order.
        m_scrollPanelInventory.ResetLayout();
        m_scrollPanelInventory.Reset();
        m_isNeedResort = false;
    }

    /// <summary>
    /// Creates one sub-item per hidden type, then fits the popup to its contents. The fitted
    /// position becomes the resting point for the slide tweens.
    /// </summary>
    private void FillSubInventory()
    {
        m_subInventoryItems = new List<dfControl>();
        m_panelSubInventory.SuspendLayout();

        foreach (InventoryType type in Inventory.instance.hiddenInventoryTypes)
        {
            dfControl itemCanvas = m_panelSubInventory.AddPrefab(subInventoryItemPrefab);
            var itemScript = itemCanvas.GetComponent<DFSubInventoryItem>();

            itemScript.inventoryType = type;

            itemScript.clickHandler += OnSubInventoryClick;
            m_subInventoryItems.Add(itemCanvas);
        }

        m_panelSubInventory.ResumeLayout();
        m_panelSubInventory.FitToContents();
        m_panelSubInventoryPosition = m_panelSubInventory.RelativePosition;
    }

    /// <summary>
    /// Tween callback that offsets the popup vertically from its resting position. The hide tween
    /// runs value 0→Size.y, so the popup slides down by its own height. Calls for any other target
    /// are ignored.
    /// </summary>
    private void UpdatePosition(float value, object obj)
    {
        if (obj == m_panelSubInventory)
        {
            Vector2 position = m_panelSubInventoryPosition;
            position.y += value;

            m_panelSubInventory.RelativePosition = position;
        }
    }

    /// <summary>
    /// Plays the submenu sound and staggers each sub-item's effect by 0.05 s: item 0 at 0 s and
    /// item 3 at 0.15 s. Children without DFSubInventoryItem do not advance the stagger.
    /// </summary>
    private void EffectSubInventory()
    {
        CommonSpace.instance.audioSound.BrushSubmenu();
        m_panelSubInventory.BringToFront();
        int i = 0;
        float step = 0.05f; 

        foreach (dfControl c in m_panelSubInventory.Controls)
        {
            DFSubInventoryItem sc = c.GetComponent<DFSubInventoryItem>();

            if (sc != null)
            {
                sc.Effect(step*i, 0.7f, 0.5f);
                i++;
            }
        }
    }

    private void ShowHideSubInventory()
    {
        if (m_panelSubInventory.IsVisible) 
            HidePanelSubInventory();
        else 
            ShowSubInventory();
    }

    /// <summary>
    /// A sub-type is folded into its parent: the parent is updated from the sub-item, and the
    /// parent's type is what gets selected. Reselecting the current type does nothing. The previous
    /// selection is captured before Select so the controller gets both values.
    /// </summary>
    private void SelectInventory(InventoryType type)
    {
        InventoryItem item = Inventory.instance.Get(type);

        if (item.GetParentType() != null)
        {
            InventoryItem parent = Inventory.instance.Get(item.GetParentType().Value);

            parent.UpdateFromSubInventory(item);
            type = parent.type;
        }

        if (type == Inventory.instance.selected) return;

        InventoryType? previousType = Inventory.instance.selected;

        Inventory.instance.Select(type);
        CommonSpace.instance.gameController.OnSelectInventory(previousType, type);

        // The sprite shows the sub-item's own type, while the count and description come from the
        // selected parent.
        ShowSelectedInventory(item.type, type, true);
    }

    /// <summary>
    /// Fills the selected panel (sprite from type; count and booster description from parentType),
    /// shows it, fades in the info label, fades out the row, and turns on the board's volume
    /// effect.
    /// </summary>
    private void ShowSelectedInventory(InventoryType type, InventoryType parentType, bool isStrongEffect)
    {
        m_spriteSelectedInventory.SpriteName = ShopEvents.GetSpriteName(type, false);
        InventoryItem parentItem = Inventory.instance.Get(parentType);
        m_labelSelectedInventory.Text = parentItem.count.ToString();

        m_labelInfo.Text = CommonSpace.instance.goods.GetBoosterDesc(parentItem.type);

        ShowSelected(isStrongEffect);
        ShowInfo(true);
        HideInventory();

        VolumeEffect(true);
    }

    private void HideSelectedInventory()
    {
        // The visibility guard keeps repeated calls from rerunning the fades or
        // VolumeEffect(false).
        if (m_panelSelectedInventory.IsVisible) 
        {
            HideSelected();
            ShowInfo(false);
            ShowInventory();
            VolumeEffect(false);
        }
    }

    private void ShowInfo(bool show)
    {
        // Running label tweens are cancelled first so a fade-in and a fade-out never fight. The
        // fade-out starts from the current opacity, so an interrupted fade-in continues smoothly.
        LeanTween.cancel(m_labelInfo.gameObject);
        
        if (show) 
        {
            LeanTween.value(m_labelInfo.gameObject, Helper.DFUpdateOpacity, 0, 1, 0.5f).setOnUpdateParam(m_labelInfo);
        }
        else
        {
            LeanTween.value(m_labelInfo.gameObject, Helper.DFUpdateOpacity, m_labelInfo.Opacity, 0, 0.5f).setOnUpdateParam(m_labelInfo);
        }
    }

    private void ShowSelected(bool isStrongEffect)
    {
        // Strong effect: a punch-eased scale value from 1 to 1.5 over 1 s, applied through
        // UpdateSize. The soft path instead fades opacity from 0 to 1 in 0.3 s.
        if (isStrongEffect)
        {
            LeanTween.cancel(m_panelSelectedInventory.gameObject);
            m_panelSelectedInventory.Opacity = 1;
            m_panelSelectedInventory.Show();
            LeanTween.value(m_panelSelectedInventory.gameObject, UpdateSize, 1, 1.5f, 1).setEase(LeanTweenType.punch).setOnUpdateParam(m_panelSelectedInventory);
        }
        else
        {
            LeanTween.cancel(m_panelSelectedInventory.gameObject);
            m_panelSelectedInventory.Opacity = 0;
            m_panelSelectedInventory.Show();
            LeanTween.value(m_panelSelectedInventory.gameObject, Helper.DFUpdateOpacity, 0, 1, 0.3f).setOnUpdateParam(m_panelSelectedInventory);
        }
    }

    /// <summary>
    /// Scales from the stored resting size, so a value of 1.2 on a 60×60 panel gives 72×72.
    /// </summary>
    private void UpdateSize(float value, object obj)
    {
        if (obj == m_panelSelectedInventory)
        {
            m_panelSelectedInventory.Size = m_panelSelectedSize * value;
        }
    }

    private void HideSelected()
    {
        // After the 0.3 s fade the panel is hidden and its opacity restored to 1, so the next
        // strong show starts fully opaque.
        LeanTween.value(m_panelSelectedInventory.gameObject, Helper.DFUpdateOpacity, 1, 0, 0.3f).setOnUpdateParam(m_panelSelectedInventory).setOnComplete((System.Object x) => {
            m_panelSelectedInventory.IsVisible = false;
            m_panelSelectedInventory.Opacity = 1;
        });
    }

    /// <summary>
    /// The row is made visible at once and fades in; HideInventory fades it out first and hides it
    /// only when the fade completes.
    /// </summary>
    private void ShowInventory()
    {
        LeanTween.cancel(m_scrollPanelInventory.gameObject);
        LeanTween.value(m_scrollPanelInventory.gameObject, Helper.DFUpdateOpacity, 0, 1, 0.3f).setOnUpdateParam(m_scrollPanelInventory);
        m_scrollPanelInventory.IsVisible = true;
    }

    private void HideInventory()
    {
        LeanTween.cancel(m_scrollPanelInventory.gameObject);
        LeanTween.value(m_scrollPanelInventory.gameObject, Helper.DFUpdateOpacity, 1, 0, 0.3f).setOnUpdateParam(m_scrollPanelInventory).setOnComplete((System.Object x) => {
            m_scrollPanelInventory.IsVisible = false;
            m_scrollPanelInventory.Opacity = 1;
        });
    }

    /// <summary>
    /// In HELP state any item click shows that booster's description and is consumed; the callers
    /// return when this is true.
    /// </summary>
    private bool IsShowHelp(InventoryType type)
    {
        if (CommonSpace.instance.gameController.state == GameState.HELP)
        {
            CommonSpace.instance.gameController.ShowHelp(CommonSpace.instance.goods.GetBoosterDesc(type));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Hidden sub-types have no row control, so the arrow targets their parent. The resolved type
    /// must be in m_inventoryTypeItemMap. Storing the control in m_visibleInventory lets the scroll
    /// handler keep the arrow on it.
    /// </summary>
    private void ShowTutorialArrowOnInventory()
    {
        if (m_tutorialInventoryType == null) return;

        InventoryType? tutorialType = m_tutorialInventoryType;

        if (Inventory.instance.GetHiddenInventoryTypesSet().Contains(tutorialType.Value))
        {
            tutorialType = Inventory.instance.GetParentType(tutorialType.Value);
        }

        dfControl c = m_inventoryTypeItemMap[tutorialType.Value];
        m_visibleInventory = c;

        m_scrollPanelInventory.ScrollIntoView(c);

        AddArrowToInventoryControl(c);
    }

    private void ShowTutorialArrowOnSubInventory()
    {
        if (m_tutorialInventoryType == null) return;
        // Clearing the tracked control stops the scroll handler from moving the arrow back to the
        // row.
        m_visibleInventory = null;
        if (!Inventory.instance.GetHiddenInventoryTypesSet().Contains(m_tutorialInventoryType.Value)) return;
        dfControl c = null;

        foreach (dfControl itemCanvas in m_subInventoryItems)
        {
            DFSubInventoryItem itemScript = itemCanvas.GetComponent<DFSubInventoryItem>();

            if (itemScript.inventoryType == m_tutorialInventoryType)
            {
                c = itemCanvas;
                break;
            }
        }
        
        if (c != null)
        {
            // The arrow appears only if the sub-item is still attached to the popup and visible,
            // since UpdateSubInventoryCount may have detached it.
            if(c.Parent == m_panelSubInventory && c.IsVisible)
            {
                AddArrowToInventoryControl(c);     
            }
        }
    }

    private void AddArrowToInventoryControl(dfControl c)
    {
        // Points the shared arrow at the control's centre in absolute coordinates: x + width/2, y
        // + height/2.
        MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().ShowArrow(new Vector2(c.GetAbsolutePosition().x + c.Width * 0.5f, c.GetAbsolutePosition().y + c.Height * 0.5f), true);
    }

    private void HideArrowDown()
    {
        m_visibleInventory = null;
        MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().HideArrow();
    }

    private void HideTutorialArrowOnSubInventory()
    {
        HideArrowDown();
    }

    public int inventoryPadding
    {
        get
        {
            return SCROLL_PANEL_PADDING_TOP;
        }
    }

    /// <summary>
    /// Rebuilds the row, then either resorts now or marks the resort as pending if the panel is
    /// hidden.
    /// </summary>
    public void OnStartLevel(int level)
    {
        FillInventory(level);
        UpdateLock(level);
    }

    public void UpdateLock(int level)
    {
        if (m_panel.IsVisible) 
        {
            ResortInventory();
        }
        else
        {
            m_isNeedResort = true;
        }
    }

    /// <summary>
    /// Null clears the arrow. A hidden sub-type with the popup open gets the arrow on its sub-item;
    /// any other case uses the row, or the parent's control for hidden types.
    /// </summary>
    public void ShowTutorialInventory(InventoryType? type)
    {
        m_tutorialInventoryType = type;

        if (type == null) 
        {
            HideArrowDown();
        }
        else
        {
            if (m_panelSubInventory.IsVisible && Inventory.instance.GetHiddenInventoryTypesSet().Contains(type.Value))
            {
                ShowTutorialArrowOnSubInventory();
            }
            else
            {
                ShowTutorialArrowOnInventory();
            }
        }
    }

    /// <summary>
    /// Detaches every popup child, unhooks its handler and hides it, then reattaches the first
    /// count controls from m_subInventoryItems in creation order. Unhooking first keeps a handler
    /// from being added twice. count must not exceed the number of hidden types; with 4 created and
    /// count 2, the first two are shown.
    /// </summary>
    public void UpdateSubInventoryCount(int count)
    {
        m_panelSubInventory.SuspendLayout();

        for (int i = m_panelSubInventory.Controls.Count - 1; i >= 0; i--)
        {
            dfControl c = m_panelSubInventory.Controls[i];
            var itemScript = c.GetComponent<DFSubInventoryItem>();
            itemScript.clickHandler -= OnSubInventoryClick;

            m_panelSubInventory.RemoveControl(c);
            c.Hide();
        }

        m_panelSubInventory.Controls.Clear();

        for (int i = 0; i < count; i++)
        {
            dfControl c = m_subInventoryItems[i];
            var itemScript = c.GetComponent<DFSubInventoryItem>();
            itemScript.clickHandler += OnSubInventoryClick;
            c.Show();

            m_panelSubInventory.AddControl(c);
        }

        m_panelSubInventory.ResumeLayout();
        m_panelSubInventory.CenterChildControls();
    }

    /// <summary>
    /// Closes the popup and the selected view together, but only when the popup is open.
    /// </summary>
    public void HideSubInventory()
    {
        if (m_panelSubInventory.IsVisible)
        {
            HidePanelSubInventory();
            HideSelectedInventory();
        }
    }

    /// <summary>
    /// Slides the popup down by its height while it fades out over 0.3 s; on completion it is
    /// hidden and its opacity reset to 1. Earlier tweens are cancelled first, and the tutorial
    /// arrow is removed.
    /// </summary>
    private void HidePanelSubInventory()
    {
        if (m_panelSubInventory.IsVisible)
        {
            LeanTween.cancel(m_panelSubInventory.gameObject);
            HideTutorialArrowOnSubInventory();
            m_panelSubInventory.SendToBack();

            LeanTween.value(m_panelSubInventory.gameObject, UpdatePosition, 0, m_panelSubInventory.Size.y, 0.3f).setOnUpdateParam(m_panelSubInventory);
            LeanTween.value(m_panelSubInventory.gameObject, Helper.DFUpdateOpacity, 1, 0, 0.3f).setOnUpdateParam(m_panelSubInventory).setOnComplete((System.Object x) => {
            m_panelSubInventory.IsVisible = false;
            m_panelSubInventory.Opacity = 1;
        });
        }
    }

    /// <summary>
    /// The popup starts one height below its rest and slides up in 0.1 s, after which the staggered
    /// item effect plays. The 0.3 s fade-in then places the tutorial arrow. IsVisible is set at
    /// once, so visibility checks treat the popup as open during the animation.
    /// </summary>
    public void ShowSubInventory()
    {
        if (!m_panelSubInventory.IsVisible)
        {
            m_panelSubInventory.CenterChildControls();

            LeanTween.cancel(m_panelSubInventory.gameObject);

            m_panelSubInventory.SendToBack();

            LeanTween.value(m_panelSubInventory.gameObject, UpdatePosition, m_panelSubInventory.Size.y, 0, 0.1f).setOnUpdateParam(m_panelSubInventory).setOnComplete(EffectSubInventory);
            LeanTween.value(m_panelSubInventory.gameObject, Helper.DFUpdateOpacity, 0, 1, 0.3f).setOnUpdateParam(m_panelSubInventory).setOnComplete(ShowTutorialArrowOnSubInventory);
            m_panelSubInventory.IsVisible = true;
        }
    }

    public bool isSubInventoryClicked
    {
        get
        {
            // True when the control under the mouse lies inside the popup.
            return dfInputManager.ControlUnderMouse != null && m_panelSubInventory.Contains(dfInputManager.ControlUnderMouse);
        }
    }

    public Vector2 GetSelectedInventoryViewportPos()
    {
        // Viewport coordinates of the selected item's sprite, taken through the GUI render camera.
        return m_spriteSelectedInventory.GUIManager.RenderCamera.WorldToViewportPoint(m_spriteSelectedInventory.transform.position);
    }

    private void VolumeEffect(bool show)
    {
        CommonSpace.instance.gameController.boardBalls.boardEffects.VolumeEffect(show);
    }

    /// <summary>
    /// Scrolls only while both the panel and the row are visible; the map lookup requires bonus to
    /// have a row control.
    /// </summary>
    public void ScrollTo(InventoryType bonus)
    {
        dfControl c = m_inventoryTypeItemMap[bonus];

        if (m_panel.IsVisible && m_scrollPanelInventory.IsVisible)
        {
            m_scrollPanelInventory.ScrollIntoView(c);
        }
    }

    public Vector3 GetViewportPos(InventoryType bonus)
    {
        // Returns Vector3.zero when the panel or the row is hidden; otherwise returns the
        // control's viewport position through the GUI camera.
        dfControl c = m_inventoryTypeItemMap[bonus];

        if (m_panel.IsVisible && m_scrollPanelInventory.IsVisible)
            return c.GUIManager.RenderCamera.WorldToViewportPoint(c.transform.position);
        else
            return Vector3.zero;
    }
}
