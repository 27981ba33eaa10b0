/*
 * Supplies display names and descriptions for lives (two fixed keys) and boosters (keyed by enum
 * name). Goods lines are loaded lazily on the first lookup, and each is turned by Stock into a
 * keyed entry. Clear forces a reload on the next lookup.
 */
using System.Collections.Generic;

public class Goods
{
    const string KEY_LIFE = "Life";
    const string KEY_LIFE_AUTO = "LifeAuto";

    IDictionary<string, Stock> m_stockDict;
    Stock   m_defaultStock;
    bool    m_isLoaded;

    public Goods()
    {
        m_stockDict = new Dictionary<string, Stock>();
        m_defaultStock = new Stock(null);
    }

    public string GetLifeName(bool isAuto) { return GetByKey(isAuto ? KEY_LIFE_AUTO : KEY_LIFE).name; }
    public string GetLifeDesc(bool isAuto) { return GetByKey(isAuto ? KEY_LIFE_AUTO : KEY_LIFE).desc; }
    public string GetLifeSpriteName() { return "icon_heart"; }

    public string GetBoosterName(InventoryType type) { return GetByKey(type.ToString()).name; }
    public string GetBoosterDesc(InventoryType type) { return GetByKey(type.ToString()).desc; }
    public string GetBoosterSpriteName(InventoryType type) { return ShopEvents.GetSpriteName(type, false); }

    /// <summary>
    /// Unknown keys resolve to the default Stock built from null, so lookups never return null.
    /// </summary>
    private Stock GetByKey(string key)
    {
        Load();
        Stock stock = null;
        m_stockDict.TryGetValue(key, out stock);
        if (stock == null) stock = m_defaultStock;
        return stock;
    }

    public void Clear()
    {
        if (m_isLoaded)
        {
            m_stockDict.Clear();
            m_isLoaded = false;
        }
    }
    
    /// <summary>
    /// Blank lines are skipped. Dictionary.Add throws on a repeated key, so each key may appear
    /// only once in the goods data.
    /// </summary>
    void Load()
    {
        if (m_isLoaded) return;
        m_isLoaded = true;

        var strings = LoadStrings();
        if (strings != null)
        {
            foreach (var str in strings)
            {
                var s = str.Trim();
                if(s.Length == 0) continue;
                var stock = new Stock(s);
                m_stockDict.Add(stock.key, stock);
            }
        }
    }

    /// <summary>
    /// Full-version builds prefer the file source and fall back to the asset when the file yields
    /// null; other builds read the asset only. If both fail, null is returned and Load adds
    /// nothing.
    /// </summary>
    private string[] LoadStrings()
    {
        string[] strings = null;
        if (Settings.isFullVersion)
        {
            BoardDataFile boardDataFile = new BoardDataFile(GameType.Shapes, GameKind.Survival);
            strings = boardDataFile.LoadGoods();
            if (strings == null)
            {
                boardDataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
                strings = boardDataFile.LoadGoods();
            }
        }
        else
        {
            BoardDataFile boardDataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
            strings = boardDataFile.LoadGoods();
        }
        return strings;
    }

}
