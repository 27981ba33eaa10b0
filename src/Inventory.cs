using System;
using System.Collections.Generic;

/// <summary>
/// The booster store: a count per booster, kept through Backup; the level at which each booster opens, from the
/// InventoriesByLevel table ("level=Type,Type" lines); and the booster selected for use. Brush has its eight colours
/// Brush1..Brush8 as hidden sub-boosters that share its count and are selected through it. Virtual boosters are given
/// for the level being played: they are kept with the counts, so a saved game keeps them, and ClearVirtualAndSave drops
/// them when a level starts afresh.
/// </summary>
public class Inventory
{
    private const string KEY_COUNTS = "c";
    private const string KEY_VIRTUAL_COUNTS = "v";

    private static Inventory m_instance = new Inventory();

    private IDictionary<InventoryType, InventoryItem> m_items;
    private IDictionary<InventoryType, int> m_openLevels;
    private InventoryType? m_selected;
    private bool m_isLoaded;

    public event Action SelectionCleared;
    public event Action<InventoryItem> CountChanged;
    public event Action AllCountsChanged;

    public static Inventory instance
    {
        get
        {
            return m_instance;
        }
    }

    private Inventory()
    {
        m_items = new Dictionary<InventoryType, InventoryItem>();
        // Values come in ascending order, so Brush exists before its colours.
        foreach (InventoryType type in Enum.GetValues(typeof(InventoryType)))
        {
            m_items[type] = new InventoryItem(type, IsHidden(type) ? m_items[InventoryType.Brush] : null);
        }
    }

    #region Counts

    /// <summary>
    /// Reads the counts from Backup; without isForce only the first time. The unlock table is read once.
    /// </summary>
    public void Load(bool isForce)
    {
        if (m_isLoaded && !isForce)
        {
            return;
        }
        m_isLoaded = true;
        if (m_openLevels == null)
        {
            m_openLevels = LoadOpenLevels();
        }
        PersistentData data = Backup.instance.LoadInventory();
        IDictionary<string, object> counts = data != null ? data.dict[KEY_COUNTS] as IDictionary<string, object> : null;
        IDictionary<string, object> virtualCounts = data != null ? data.dict[KEY_VIRTUAL_COUNTS] as IDictionary<string, object> : null;
        foreach (InventoryType type in GetBarTypes())
        {
            m_items[type].SetCounts(GetCount(counts, type), GetCount(virtualCounts, type));
        }
        if (AllCountsChanged != null)
        {
            AllCountsChanged();
        }
    }

    public void Save()
    {
        IDictionary<string, object> counts = new Dictionary<string, object>();
        IDictionary<string, object> virtualCounts = new Dictionary<string, object>();
        foreach (InventoryType type in GetBarTypes())
        {
            InventoryItem item = m_items[type];
            if (item.count > item.virtualCount)
            {
                counts[type.ToString()] = item.count - item.virtualCount;
            }
            if (item.virtualCount > 0)
            {
                virtualCounts[type.ToString()] = item.virtualCount;
            }
        }
        IDictionary<string, object> dict = new Dictionary<string, object>();
        dict[KEY_COUNTS] = counts;
        dict[KEY_VIRTUAL_COUNTS] = virtualCounts;
        Backup.instance.SaveInventory(new PersistentData(dict));
    }

    public InventoryItem Get(InventoryType type)
    {
        Load(false);
        return m_items[type];
    }

    public int CountOf(InventoryType type)
    {
        return Get(type).count;
    }

    /// <summary>
    /// Adds boosters (to the parent's count for a sub-booster) and saves; isNotify raises CountChanged now, otherwise
    /// the caller raises it later through EventCountChanged.
    /// </summary>
    public void AddAndSave(InventoryType type, int count, bool isNotify)
    {
        Get(type).Add(count, false);
        Save();
        if (isNotify)
        {
            EventCountChanged(type);
        }
    }

    /// <summary>
    /// Gives boosters for the level being played only (the booster a tutorial step asks for).
    /// </summary>
    public void AddVirtualAndSave(InventoryType type, int count)
    {
        Get(type).Add(count, true);
        Save();
        EventCountChanged(type);
    }

    public void ClearVirtualAndSave()
    {
        Load(false);
        foreach (InventoryType type in GetBarTypes())
        {
            InventoryItem item = m_items[type];
            item.SetCounts(item.count - item.virtualCount, 0);
        }
        Save();
        if (AllCountsChanged != null)
        {
            AllCountsChanged();
        }
    }

    /// <summary>
    /// Raises CountChanged with the item that holds the count (the parent for a sub-booster).
    /// </summary>
    public void EventCountChanged(InventoryType type)
    {
        InventoryType? parentType = GetParentType(type);
        InventoryItem item = Get(parentType.HasValue ? parentType.Value : type);
        if (CountChanged != null)
        {
            CountChanged(item);
        }
    }

    #endregion

    #region Selection

    public InventoryType? selected
    {
        get
        {
            return m_selected;
        }
    }

    public InventoryItem selectedItem
    {
        get
        {
            return m_selected.HasValue ? Get(m_selected.Value) : null;
        }
    }

    /// <summary>
    /// Selects a booster for use; a booster at 0 cannot be selected. A sub-booster is selected through its parent,
    /// which takes on what the sub-booster does.
    /// </summary>
    public void Select(InventoryType type)
    {
        InventoryItem item = Get(type);
        if (item.count <= 0)
        {
            return;
        }
        InventoryType? parentType = item.GetParentType();
        if (parentType.HasValue)
        {
            Get(parentType.Value).UpdateFromSubInventory(item);
            type = parentType.Value;
        }
        m_selected = type;
    }

    public void ClearSelection()
    {
        if (m_selected.HasValue)
        {
            m_selected = null;
            if (SelectionCleared != null)
            {
                SelectionCleared();
            }
        }
    }

    #endregion

    #region Types and unlocking

    public InventoryType? GetParentType(InventoryType type)
    {
        return Get(type).GetParentType();
    }

    /// <summary>
    /// The sub-boosters, shown in sub-panels instead of the bar: the colours Brush1..Brush8.
    /// </summary>
    public IEnumerable<InventoryType> hiddenInventoryTypes
    {
        get
        {
            foreach (InventoryType type in Enum.GetValues(typeof(InventoryType)))
            {
                if (IsHidden(type))
                {
                    yield return type;
                }
            }
        }
    }

    public HashSet<InventoryType> GetHiddenInventoryTypesSet()
    {
        return new HashSet<InventoryType>(hiddenInventoryTypes);
    }

    /// <summary>
    /// A sub-booster opens with its parent.
    /// </summary>
    public bool IsUnlocked(int level, InventoryType type)
    {
        InventoryType? parentType = GetParentType(type);
        int openLevel;
        return m_openLevels.TryGetValue(parentType.HasValue ? parentType.Value : type, out openLevel) && openLevel <= level;
    }

    public IEnumerable<InventoryType> GetUnlockedTypes(int level)
    {
        List<InventoryType> types = new List<InventoryType>();
        foreach (InventoryType type in GetBarTypes())
        {
            if (IsUnlocked(level, type))
            {
                types.Add(type);
            }
        }
        return types;
    }

    /// <summary>
    /// The boosters that open at exactly this level; null when none does.
    /// </summary>
    public IList<InventoryType> GetNewOpenedTypes(int level)
    {
        Load(false);
        List<InventoryType> types = null;
        foreach (InventoryType type in GetBarTypes())
        {
            int openLevel;
            if (m_openLevels.TryGetValue(type, out openLevel) && openLevel == level)
            {
                if (types == null)
                {
                    types = new List<InventoryType>();
                }
                types.Add(type);
            }
        }
        return types;
    }

    /// <summary>
    /// Every booster of the bar in its order: the open ones with a count first, then the open ones at 0, then the
    /// locked ones; within each group in type order.
    /// </summary>
    public IEnumerable<InventoryType> GetTypesSorted(int level)
    {
        List<InventoryType> types = new List<InventoryType>();
        for (int group = 0; group < 3; group++)
        {
            foreach (InventoryType type in GetBarTypes())
            {
                int typeGroup = !IsUnlocked(level, type) ? 2 : (CountOf(type) > 0 ? 0 : 1);
                if (typeGroup == group)
                {
                    types.Add(type);
                }
            }
        }
        return types;
    }

    #endregion

    private static bool IsHidden(InventoryType type)
    {
        return type >= InventoryType.Brush1;
    }

    private static IEnumerable<InventoryType> GetBarTypes()
    {
        foreach (InventoryType type in Enum.GetValues(typeof(InventoryType)))
        {
            if (!IsHidden(type))
            {
                yield return type;
            }
        }
    }

    private static int GetCount(IDictionary<string, object> counts, InventoryType type)
    {
        object value;
        return counts != null && counts.TryGetValue(type.ToString(), out value) ? Helper.ToInt(value) : 0;
    }

    /// <summary>
    /// Level at which each listed booster opens: lines "level=Type,Type"; a type listed twice opens at its lower level.
    /// </summary>
    private static IDictionary<InventoryType, int> LoadOpenLevels()
    {
        IDictionary<InventoryType, int> openLevels = new Dictionary<InventoryType, int>();
        string content = LoadString();
        if (content != null)
        {
            foreach (string line in content.Split('\n'))
            {
                string[] lineData = line.Split('=');
                if (lineData.Length > 1)
                {
                    int level = int.Parse(lineData[0].Trim());
                    foreach (string name in lineData[1].Split(','))
                    {
                        if (name.Trim().Length == 0)
                        {
                            continue;
                        }
                        InventoryType type = Helper.ToEnum<InventoryType>(name.Trim());
                        int openLevel;
                        if (!openLevels.TryGetValue(type, out openLevel) || level < openLevel)
                        {
                            openLevels[type] = level;
                        }
                    }
                }
            }
        }
        return openLevels;
    }

    /// <summary>
    /// The full version reads the editable file first and falls back to the built-in table.
    /// </summary>
    private static string LoadString()
    {
        string content = null;
        if (Settings.isFullVersion)
        {
            content = new BoardDataFile(GameType.Shapes, GameKind.Survival).LoadInventoriesByLevel();
        }
        if (content == null)
        {
            content = new BoardDataAsset(GameType.Shapes, GameKind.Survival).LoadInventoriesByLevel();
        }
        return content;
    }
}
