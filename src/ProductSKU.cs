/*
 * Maps store product ids to inventory items and back. The static constructor gathers every public
 * const string of the class into a set by reflection, and IsValid and SKUToType check incoming ids
 * against that set. GetSkuForInventory builds an id from an InventoryType and a moves flag, and
 * SKUToType reverses that mapping.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Linq;


public class ProductSKU
{
    public const string SKU_LIVES = "lives";

    public const string SKU_BOOSTER_01 = "booster_01";
    public const string SKU_BOOSTER_02 = "booster_02";
    public const string SKU_BOOSTER_03 = "booster_03";
    public const string SKU_BOOSTER_05 = "booster_05";
    public const string SKU_BOOSTER_07 = "booster_07";
    public const string SKU_BOOSTER_08 = "booster_08";
    public const string SKU_BOOSTER_09 = "booster_09";

    public const string SKU_BOOSTER_01_MOVES = "booster_01_moves";
    public const string SKU_BOOSTER_02_MOVES = "booster_02_moves";
    public const string SKU_BOOSTER_03_MOVES = "booster_03_moves";
    public const string SKU_BOOSTER_05_MOVES = "booster_05_moves";
    public const string SKU_BOOSTER_07_MOVES = "booster_07_moves";
    public const string SKU_BOOSTER_08_MOVES = "booster_08_moves";
    public const string SKU_BOOSTER_09_MOVES = "booster_09_moves";

    /// <summary>
    /// Filled once by the static constructor and only read afterwards.
    /// </summary>
    private static HashSet<string> s_skuSet;

	/// <summary>
	/// Each of the seven booster types has a plain id and a "_moves" id, so Bomb with moves gives
	/// "booster_02_moves". Any other type returns an empty string, which IsValid rejects.
	/// </summary>
	public static string GetSkuForInventory(InventoryType type, bool withMoves)
	{
        switch (type)
		{
		case InventoryType.Hammer:
            return withMoves ? SKU_BOOSTER_01_MOVES : SKU_BOOSTER_01;
		case InventoryType.Bomb:
            return withMoves ? SKU_BOOSTER_02_MOVES : SKU_BOOSTER_02;
		case InventoryType.Lightning:
			return withMoves ? SKU_BOOSTER_03_MOVES : SKU_BOOSTER_03;
		case InventoryType.SuperBrush:
            return withMoves ? SKU_BOOSTER_05_MOVES : SKU_BOOSTER_05;
		case InventoryType.Swap:
			return withMoves ? SKU_BOOSTER_07_MOVES : SKU_BOOSTER_07;
		case InventoryType.Teleport:
			return withMoves ? SKU_BOOSTER_08_MOVES : SKU_BOOSTER_08;
		case InventoryType.Reducer:
			return withMoves ? SKU_BOOSTER_09_MOVES : SKU_BOOSTER_09;
		default:
			return string.Empty;
		}
	}

	public static string GetSkuForLives()
	{
		return ProductSKU.SKU_LIVES;
	}

    /// <summary>
    /// GetFields returns public fields and IsLiteral keeps only constants, so the set holds the 15
    /// ids declared above. Any public const added to this class becomes valid automatically;
    /// s_skuSet itself is private and not a constant, so it is left out.
    /// </summary>
    static ProductSKU()
    {
        s_skuSet = new HashSet<string>();
        FieldInfo[] fields = typeof(ProductSKU).GetFields();
        foreach (var field in fields)
        {
            if (field.IsLiteral)
            {
                s_skuSet.Add(field.GetRawConstantValue().ToString());
            }
        }
    }

	public static bool IsValid(string sku)
	{
        return s_skuSet.Contains(sku);
	}

    /// <summary>
    /// Splits an id into flags for a purchase. Every valid id gives count 3, lives included, while
    /// an unknown id gives count 0 with both flags false. For example, "booster_05_moves" gives
    /// SuperBrush, isMoves true and count 3.
    /// </summary>
    public static void SKUToType(string sku, out bool isLife, out bool isMoves, out InventoryType inventoryType, out int count)
    {
        // Assigned before the check because an out parameter must be set on every path; only
        // booster ids overwrite it, so lives and unknown ids return Invisibility.
        inventoryType = InventoryType.Invisibility;
        if (IsValid(sku))
        {
            // "lives" is the only valid id that skips the switch.
            isLife = sku == GetSkuForLives();
            isMoves = false;
            if (!isLife)
            {
                switch (sku)
                {
                    case SKU_BOOSTER_01:
                        inventoryType = InventoryType.Hammer;
                        break;
                    case SKU_BOOSTER_01_MOVES:
                        inventoryType = InventoryType.Hammer;
                        isMoves = true;
                        break;
                    case SKU_BOOSTER_02:
                        inventoryType = InventoryType.Bomb;
                        break;
                    case SKU_BOOSTER_02_MOVES:
                        inventoryType = InventoryType.Bomb;
                        isMoves = true;
                        break;
                    case SKU_BOOSTER_03:
                        inventoryType = InventoryType.Lightning;
                        break;
                    case SKU_BOOSTER_03_MOVES:
                        inventoryType = InventoryType.Lightning;
                        isMoves = true;
                        break;
                    case SKU_BOOSTER_05:
                        inventoryType = InventoryType.SuperBrush;
                        break;
                    case SKU_BOOSTER_05_MOVES:
                        inventoryType = InventoryType.SuperBrush;
                        isMoves = true;
                        break;
                    case SKU_BOOSTER_07:
                        inventoryType = InventoryType.Swap;
                        break;
                    case SKU_BOOSTER_07_MOVES:
                        inventoryType = InventoryType.Swap;
                        isMoves = true;
                        break;
                    case SKU_BOOSTER_08:
                        inventoryType = InventoryType.Teleport;
                        break;
                    case SKU_BOOSTER_08_MOVES:
                        inventoryType = InventoryType.Teleport;
                        isMoves = true;
                        break;
                    case SKU_BOOSTER_09:
                        inventoryType = InventoryType.Reducer;
                        break;
                    case SKU_BOOSTER_09_MOVES:
                        inventoryType = InventoryType.Reducer;
                        isMoves = true;
                        break;
                }
            }
            count = 3;
        }
        else
        {
            isLife = false;
            isMoves = false;
            count = 0;
        }
    }
}
