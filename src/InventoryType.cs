/// <summary>
/// Booster kinds. 0 is no booster; the eleven boosters of the bar are 1-11 (the numbers analytics send and the store
/// codes booster_01..booster_09 use); Brush1..Brush8 are the colours of Brush, chosen in its sub-panel.
/// </summary>
public enum InventoryType : int
{
    Hammer = 1,
    Bomb = 2,
    Lightning = 3,
    Brush = 4,
    SuperBrush = 5,
    Invisibility = 6,
    Swap = 7,
    Teleport = 8,
    Reducer = 9,
    Flag = 10,
    Repeater = 11,
    Brush1 = 12,
    Brush2 = 13,
    Brush3 = 14,
    Brush4 = 15,
    Brush5 = 16,
    Brush6 = 17,
    Brush7 = 18,
    Brush8 = 19,
}
