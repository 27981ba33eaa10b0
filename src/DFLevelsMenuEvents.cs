/*
 * Drives the level-selection menu: it loads the sorted names of the built-in or editable levels
 * for the game type and kind chosen in the menu settings, and shows one of two list boxes. Each
 * name gets a display label in a parallel array, and a text filter can narrow the shown labels. A
 * click or Return on a label maps it back to its index in the full array, loads that board and
 * starts the game. Update polls the menu settings about twice a second and reloads the lists when
 * the type or kind changes. A remembered label keeps the selection across reloads and filter
 * changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DFLevelsMenuEvents : MonoBehaviour
{
    const string LabelGameType = "LabelGameType";
    const string ButtonEditor = "ButtonEditor";
    const string ButtonMainMenu = "ButtonMainMenu";
    const string ButtonPlay = "ButtonPlay";
    const string ButtonRefresh = "ButtonRefresh";
    const string CheckboxEditableLevels = "CheckboxEditableLevels";
    const string ListboxMainLevels = "ListboxMainLevels";
    const string ListboxEditableLevels = "ListboxEditableLevels";
    const string TextboxFilter = "TextboxFilter";
    const string SpriteFilter = "SpriteFilter";
    /// <summary>
    /// Neither ordering dictionary is read or written anywhere in this class.
    /// </summary>
    static Dictionary<string, int> m_levelOrder;
    static Dictionary<string, int> m_tutorialOrder;
    const string ButtonClearFilter = "ButtonClearFilter";
    /// <summary>
    /// Selects which list is active; every Show, Reload and Open call branches on it.
    /// </summary>
    bool m_isEditableLevels;
    BoardDataFile m_boardDataFileAdditional;
    /// <summary>
    /// Sorted level names; the label array at the same index holds the text shown for that name.
    /// </summary>
    string[] m_editableLevelNames;
    string[] m_editableLevelLabels;
    /// <summary>
    /// Subset of the labels that match the filter text, in the same sorted order; listbox indices
    /// refer to this array while filtering is on.
    /// </summary>
    string[] m_editableLevelLabelsFiltered;
    HashSet<string> m_editableTutorialNames;
    BoardDataFile m_boardDataFileMain;
    string[] m_mainLevelNames;
    string[] m_mainLevelLabels;
    string[] m_mainLevelLabelsFiltered;
    HashSet<string> m_mainTutorialNames;
    GameType m_type;
    GameKind m_kind;

    /// <summary>
    /// Time threshold for the next settings poll in Update.
    /// </summary>
    float m_validateTime;
    bool m_needRefreshMainLevels;
    bool m_needRefreshEditableLevels;
    bool m_needRefreshMainLevelsFiltered;
    bool m_needRefreshEditableLevelsFiltered;
    bool m_isFiltered;
    bool m_isFilteredMainSelected;
    /// <summary>
    /// Set only once the user clicks an item while filtering; until then
    /// FilteredSelectedIndexToRegular returns the index unchanged.
    /// </summary>
    bool m_isFilteredEditableSelected;
    /// <summary>
    /// Label text of the last clicked item, used by FindSelectedIndex to restore the selection
    /// after a reload.
    /// </summary>
    string m_filteredSelectedMainLabel;
    string m_filteredSelectedEditableLabel;

    dfPanel m_panel;
    dfLabel m_labelGameType;
    dfControl m_buttonRefresh;
    dfControl m_buttonPlay;
    dfListbox m_listboxMainLevels;
    dfListbox m_listboxEditableLevels;
    dfSprite m_spriteFilter;
    dfTextbox m_textboxFilter;

    void Start()
    {
        m_panel = GetComponent<dfPanel>();
        m_labelGameType = m_panel.Find<dfLabel>(LabelGameType);
        m_buttonRefresh = m_panel.Find(ButtonRefresh);
        m_buttonPlay = m_panel.Find(ButtonPlay);
        m_panel.IsVisibleChanged += OnScreenVisibleChanged;

        m_listboxMainLevels = m_panel.Find<dfListbox>(ListboxMainLevels);
        m_listboxEditableLevels = m_panel.Find<dfListbox>(ListboxEditableLevels);
        m_listboxMainLevels.ItemClicked += OnListItemClicked;
        m_listboxEditableLevels.ItemClicked += OnListItemClicked;
        m_listboxMainLevels.KeyUp += OnListKeyUp;
        m_listboxEditableLevels.KeyUp += OnListKeyUp;

        dfCheckbox checkboxEditableLevels = m_panel.Find<dfCheckbox>(CheckboxEditableLevels);
        // The checkbox starts from the field's default, so the menu opens on the built-in list.
        checkboxEditableLevels.IsChecked = m_isEditableLevels;

        m_spriteFilter = m_panel.Find<dfSprite>(SpriteFilter);
        m_spriteFilter.Hide();
        m_textboxFilter = m_panel.Find<dfTextbox>(TextboxFilter);
        m_textboxFilter.TextChanged += HandleFilterTextChanged;
    }

    public void OnKeyEscape()
    {
        GoToMainMenu();
    }

    void Update()
    {
        // The threshold also shrinks by the frame time before the test, so the interval between
        // polls comes out at or just under 0.5 seconds.
        m_validateTime -= Time.deltaTime;
        if (Time.time >= m_validateTime && m_panel.IsVisible)
        {
            m_validateTime = Time.time + 0.5f;
            var gd = Settings.instance.GetMenuData();
            // A reload is also forced when the active list has never been loaded, which is what
            // fills it the first time the panel is visible.
            if (gd.type != m_type || gd.kind != m_kind || (m_isEditableLevels && m_editableLevelNames == null) || (! m_isEditableLevels && m_mainLevelNames == null))
            {
                m_type = gd.type;
                m_kind = gd.kind;
                UpdateLabelGameType();
                m_needRefreshMainLevels = true;
                m_needRefreshEditableLevels = true;
                // Old selections are cleared because list indices from the previous type or kind
                // no longer refer to the same levels.
                m_listboxEditableLevels.SelectedIndex = -1;
                m_listboxMainLevels.SelectedIndex = -1;
                if (m_isEditableLevels)
                {
                    ShowEditableLevels(m_needRefreshEditableLevels);
                }
                else
                {
                    ShowMainLevels(m_needRefreshMainLevels);
                }
            }
        }
    }

    public void OnClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        switch (mouseEvent.Source.name)
        {
            case ButtonEditor:
                GoToEditor();
                break;
            case ButtonMainMenu:
                GoToMainMenu();
                break;
            case ButtonPlay:
                GoToGame();
                break;
            case ButtonRefresh:
                if (m_isEditableLevels)
                {
                    ShowEditableLevels(true);
                }
                else
                {
                    ShowMainLevels(true);
                }
                break;
            case ButtonClearFilter:
                ClearFilter();
                break;
        }
    }

    public void OnCheckChanged(dfControl control, bool value)
    {
        switch (control.name)
        {
            case CheckboxEditableLevels:
                if (value)
                {
                    ShowEditableLevels(false);
                }
                else
                {
                    ShowMainLevels(false);
                }
                break;
        }
    }

    /// <summary>
    /// Converts an index in the filtered labels to the index of the same label in the full labels,
    /// which is also the index into the level names. Example: labels {a, b, c} filtered to {c};
    /// index 0 gives "c", found at 2, so 2 is returned. Negative indices, and calls when no
    /// filtered item is flagged as selected, return the input unchanged.
    /// </summary>
    int FilteredSelectedIndexToRegular(int selIndex, bool isEditableLevels)
    {
        if (selIndex >= 0 && m_isFiltered)
        {
            if (isEditableLevels && m_isFilteredEditableSelected)
            {
                string selName = m_editableLevelLabelsFiltered[selIndex];
                for (int i = 0; i < m_editableLevelLabels.Length; i++)
                {
                    if (selName == m_editableLevelLabels[i])
                    {
                        selIndex = i;
                        break;
                    }
                }
            }
            else if (!isEditableLevels && m_isFilteredMainSelected)
            {
                string selName = m_mainLevelLabelsFiltered[selIndex];
                for (int i = 0; i < m_mainLevelLabels.Length; i++)
                {
                    if (selName == m_mainLevelLabels[i])
                    {
                        selIndex = i;
                        break;
                    }
                }
            }
        }
        return selIndex;
    }

    public void OnListItemClicked(dfControl control, int selectedIndex)
    {
        if (selectedIndex >= 0)
        {
            if (m_isEditableLevels)
            {
                if (m_isFiltered)
                {
                    m_isFilteredEditableSelected = true;
                    m_filteredSelectedEditableLabel = m_editableLevelLabelsFiltered[selectedIndex];
                    selectedIndex = FilteredSelectedIndexToRegular(selectedIndex, m_isEditableLevels);
                }
                // The screen argument is not used by OpenEditableLevel.
                OpenEditableLevel(selectedIndex, MenuController.screen.Game);
            }
            else
            {
                if (m_isFiltered)
                {
                    m_isFilteredMainSelected = true;
                    m_filteredSelectedMainLabel = m_mainLevelLabelsFiltered[selectedIndex];
                    selectedIndex = FilteredSelectedIndexToRegular(selectedIndex, m_isEditableLevels);
                }
                OpenMainLevel(selectedIndex, MenuController.screen.Game);
            }
        }
    }

    public void OnListKeyUp(dfControl control, dfKeyEventArgs keyEvent)
    {
        if (keyEvent.KeyCode == KeyCode.Return)
        {
            // Return acts like a click on whatever the active listbox has selected; an index of -1
            // is ignored by OnListItemClicked.
            int index = m_isEditableLevels ? m_listboxEditableLevels.SelectedIndex : m_listboxMainLevels.SelectedIndex;
            OnListItemClicked(m_isEditableLevels ? m_listboxEditableLevels : m_listboxMainLevels, index);
            // Marks the key event as handled once it has been used to open a level.
            keyEvent.Use();
        }
    }

    public void OnScreenVisibleChanged(dfControl control, bool value)
    {
        if (value)
        {
            ShowButtonPlay();
            FocusOnList();
        }
    }

    void FocusOnList()
    {
        if (m_listboxMainLevels.IsVisible)
        {
            m_listboxMainLevels.Focus();
        }
        else if (m_listboxEditableLevels.IsVisible)
        {
            m_listboxEditableLevels.Focus();
        }
    }

    void UpdateLabelGameType()
    {
        // Shows the enum values of type and kind, separated by a space.
        m_labelGameType.Text = string.Format("{0} {1}", m_type, m_kind);
    }

    void ShowButtonRefresh()
    {
        m_buttonRefresh.IsVisible = m_isEditableLevels;
    }

    void ShowButtonPlay()
    {
        // The Play button, which resumes the current game, is hidden when the game settings have
        // changed or the saved game is finished.
        bool firstLevelWaitForStart = Settings.instance.isGameChanged ||
            Settings.instance.GetGameData(false).isFinished;
        m_buttonPlay.IsVisible = ! firstLevelWaitForStart;
    }
    
    void ShowListboxLevels()
    {
        m_listboxMainLevels.IsVisible = ! m_isEditableLevels;
        m_listboxMainLevels.Scrollbar.IsVisible = m_listboxMainLevels.IsVisible;
        m_listboxEditableLevels.IsVisible = m_isEditableLevels;
        m_listboxEditableLevels.Scrollbar.IsVisible = m_listboxEditableLevels.IsVisible;
    }

    void ReloadListboxLevels()
    {
        if (m_isEditableLevels)
        {
            // Items come from the filtered array while filtering is on, so a filtered listbox
            // index has to be converted before it is used as a level index.
            m_listboxEditableLevels.Items = m_isFiltered ? m_editableLevelLabelsFiltered : m_editableLevelLabels;
            m_listboxEditableLevels.SelectedIndex = FindSelectedIndex(m_isEditableLevels);
            // Scrolls the restored selection into view; -1 leaves nothing selected.
            m_listboxEditableLevels.EnsureVisible(m_listboxEditableLevels.SelectedIndex);
        }
        else
        {
            m_listboxMainLevels.Items = m_isFiltered ? m_mainLevelLabelsFiltered : m_mainLevelLabels;
            m_listboxMainLevels.SelectedIndex = FindSelectedIndex(m_isEditableLevels);
            m_listboxMainLevels.EnsureVisible(m_listboxMainLevels.SelectedIndex);
        }
    }

    /// <summary>
    /// Looks up the remembered label in whichever array the listbox currently shows; returns -1
    /// when no label is remembered or the label is not in the current array.
    /// </summary>
    private int FindSelectedIndex(bool isEditableLevels)
    {
        int index = -1;
        string selLabel = isEditableLevels ? m_filteredSelectedEditableLabel : m_filteredSelectedMainLabel;
        if (selLabel != null && selLabel.Length > 0)
        {
            string[] curLabels = null;
            if (m_isFiltered)
            {
                curLabels = (isEditableLevels ? m_editableLevelLabelsFiltered : m_mainLevelLabelsFiltered);
            }
            else
            {
                curLabels = (isEditableLevels ? m_editableLevelLabels : m_mainLevelLabels);
            }
            for (int i = 0; i < curLabels.Length; i++)
            {
                if (selLabel == curLabels[i])
                {
                    index = i;
                    break;
                }
            }
        }
        return index;
    }

    void OpenMainLevel(int levelNum, MenuController.screen screen)
    {
        // Indices past the end are ignored, so a stale index cannot read past the array; if
        // loading fails the method does nothing either.
        if (levelNum >= m_mainLevelNames.Length)
        {
            return;
        }
        if (m_boardDataFileMain.LoadBoardData(m_mainLevelNames[levelNum]))
        {
            Settings.instance.StartNewGame(false);
            // The whole sorted name array is handed over together with the loaded board.
            Settings.instance.GetMenuData().StartBoard(m_boardDataFileMain, m_boardDataFileMain.boardData, m_mainLevelNames);
            MenuController.instance.ShowGame(true, false);
        }
    }

    void OpenEditableLevel(int levelNum, MenuController.screen screen)
    {
        if (levelNum >= m_editableLevelNames.Length)
        {
            return;
        }
        if (m_boardDataFileAdditional.LoadBoardData(m_editableLevelNames[levelNum]))
        {
            Settings.instance.StartNewGame(false);
            Settings.instance.GetMenuData().StartBoard(m_boardDataFileAdditional, m_boardDataFileAdditional.boardData, m_editableLevelNames);
            MenuController.instance.ShowGame(true, false);
        }
    }

    void ShowEditableLevels(bool reload)
    {
        m_isEditableLevels = true;
        // Level names are re-read only on request or when a refresh is pending; otherwise
        // switching lists reuses the cached arrays.
        if (reload || m_needRefreshEditableLevels)
        {
            ReloadEditableLevels();
        }
        // Order matters: the labels must exist before filtering, and the filtered array must be
        // rebuilt before ReloadListboxLevels picks it up.
        if (m_isFiltered)
        {
            UpdateEditableFilterData();
        }
        ReloadListboxLevels();
        ShowButtonRefresh();
        ShowListboxLevels();
        m_needRefreshEditableLevels = false;
        m_listboxEditableLevels.Focus();
    }

    /// <summary>
    /// A new file object is created for the current type and kind, and its names are sorted so the
    /// label and name arrays stay in step. Tutorial levels get a "&lt;T&gt; " prefix in their label
    /// only, so the filter also matches that prefix.
    /// </summary>
    void ReloadEditableLevels()
    {
        m_boardDataFileAdditional = new BoardDataFile(m_type, m_kind);
        m_editableLevelNames = m_boardDataFileAdditional.GetSavedLevelNamesArray();
        Array.Sort(m_editableLevelNames);
        m_editableTutorialNames = m_boardDataFileAdditional.GetSavedTutorialNamesSet();
        m_editableLevelLabels = new string[m_editableLevelNames.Length];
        for (int i = 0; i < m_editableLevelLabels.Length; i++)
        {
            if (m_editableTutorialNames.Contains(m_editableLevelNames[i]))
            {
                m_editableLevelLabels[i] = "<T> " + m_editableLevelNames[i];
            }
            else
            {
                m_editableLevelLabels[i] = m_editableLevelNames[i];
            }
        }
    }

    /// <summary>
    /// Public entry to mark the editable list stale; it is reloaded at once if it is showing,
    /// otherwise the next time it is shown.
    /// </summary>
    public void UpdateEditableLevels()
    {
        m_needRefreshEditableLevels = true;
        if (m_isEditableLevels)
        {
            ShowEditableLevels(false);
        }
    }

    void ShowMainLevels(bool reload)
    {
        m_isEditableLevels = false;
        if (reload || m_needRefreshMainLevels)
        {
            ReloadMainLevels();
        }
        if (m_isFiltered)
        {
            UpdateMainFilterData();
        }
        ReloadListboxLevels();
        ShowButtonRefresh();
        ShowListboxLevels();
        m_needRefreshMainLevels = false;
        m_listboxMainLevels.Focus();
    }

    void ReloadMainLevels()
    {        
        // The main list reads from a BoardDataAsset held in the same field type as the editable
        // list's file, so both lists are opened through the same LoadBoardData call.
        m_boardDataFileMain = new BoardDataAsset(m_type, m_kind);
        m_mainLevelNames = m_boardDataFileMain.GetSavedLevelNamesArray();
        Array.Sort(m_mainLevelNames);
        m_mainTutorialNames = m_boardDataFileMain.GetSavedTutorialNamesSet();
        m_mainLevelLabels = new string[m_mainLevelNames.Length];
        for (int i = 0; i < m_mainLevelLabels.Length; i++)
        {
            if (m_mainTutorialNames.Contains(m_mainLevelNames[i]))
            {
                m_mainLevelLabels[i] = "<T> " + m_mainLevelNames[i];
            }
            else
            {
                m_mainLevelLabels[i] = m_mainLevelNames[i];
            }
        }
    }

    void UpdateMainFilterData()
    {
        // The main list may not be loaded yet when SetFilter refilters both lists; the pending
        // flag records that filtering is still outstanding.
        if (m_mainLevelLabels == null)
        {
            m_needRefreshMainLevelsFiltered = true;
            return;
        }
        m_needRefreshMainLevelsFiltered = false;
        string filterText = m_textboxFilter.Text;
        {
            List<string> list = new List<string>(m_mainLevelLabels.Length);
            for (int i = 0; i < m_mainLevelLabels.Length; i++)
            {
                // Filtering keeps the sorted order of the full list, so two equal labels map back
                // to the first match in FilteredSelectedIndexToRegular.
                if (m_mainLevelLabels[i].Contains(filterText, true))
                {
                    list.Add(m_mainLevelLabels[i]);
                }
            }
            m_mainLevelLabelsFiltered = list.ToArray();
        }
    }

    void UpdateEditableFilterData()
    {
        if (m_editableLevelLabels == null)
        {
            m_needRefreshEditableLevelsFiltered = true;
            return;
        }
        m_needRefreshEditableLevelsFiltered = false;
        string filterText = m_textboxFilter.Text;
        {
            List<string> list = new List<string>(m_editableLevelLabels.Length);
            for (int i = 0; i < m_editableLevelLabels.Length; i++)
            {
                if (m_editableLevelLabels[i].Contains(filterText, true))
                {
                    list.Add(m_editableLevelLabels[i]);
                }
            }
            m_editableLevelLabelsFiltered = list.ToArray();
        }
    }

    void GoToMainMenu()
    {
        MenuController.instance.ShowMainMenu();
    }

    void GoToGame()
    {
        MenuController.instance.ShowGame(false, false);
    }

    void GoToEditor()
    {
        MenuController.instance.ShowEditor(false);
    }

    void HandleFilterTextChanged(dfControl control, string value)
    {
        // An empty text box clears the filter instead of filtering with an empty string.
        if (value.Length > 0)
        {
            SetFilter();
        }
        else
        {
            ClearFilter();
        }
    }

    void SetFilter()
    {
        if (m_textboxFilter.Text == string.Empty)
        {
            return;
        }
        m_spriteFilter.Show();
        m_isFiltered = true;
        // Both lists are refiltered so switching lists later shows data that matches the current
        // text.
        UpdateMainFilterData();
        UpdateEditableFilterData();
        ReloadListboxLevels();
    }

    void ClearFilter()
    {
        // Returning early here also stops the repeat call if clearing the text box below raises
        // TextChanged again, since the flag is already false by then.
        if (!m_isFiltered)
        {
            return;
        }
        m_isFilteredMainSelected = false;
        m_isFilteredEditableSelected = false;
        m_isFiltered = false;
        m_textboxFilter.Text = string.Empty;
        m_spriteFilter.Hide();
        m_needRefreshEditableLevelsFiltered = false;
        m_needRefreshMainLevelsFiltered = false;
        // The listbox is reloaded while the remembered labels are still set, so the clicked level
        // stays selected in the full list; they are cleared only afterwards.
        ReloadListboxLevels();
        m_filteredSelectedMainLabel = null;
        m_filteredSelectedEditableLabel = null;
    }
}
