/*
 * A monster queue entry holds a type, count and length, with a text form of "key/count/length".
 * The static constructor builds two-way maps between the monster types from
 * ArtefactModel.GetMonsters and their string keys. The constructors and ChangeType keep length at
 * 1 for types that are not multi-cell and refresh the key and label. FromString rebuilds an entry,
 * with defaults for missing or bad fields.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class MonsterParam
{
    static IDictionary<string, ArtefactType> s_keyToType;
    static IDictionary<ArtefactType, string> s_typeToKey;

    public string key;
    public string label;
	public ArtefactType type;
    public int count = 1;
    public int length = 1;
	public bool isSelectingType;
	public bool isDeleting;
	
	public MonsterParam(ArtefactType type, int count, int length)
	{
	    this.type = type;
        this.count = count;
        this.length = length;
        ValidateLength();
        InitKeyLabel();
	}
	public MonsterParam(ArtefactType type, int count) : this(type, count, 1) {}
	public MonsterParam(ArtefactType type) : this(type, 1, 1) {}
	
	#region Chache
    /// <summary>
    /// Only types returned by GetMonsters get keys. InitKeyLabel indexes s_typeToKey directly, so
    /// any other type throws KeyNotFoundException.
    /// </summary>
    static MonsterParam()
    {
        s_keyToType = new Dictionary<string, ArtefactType>();
        s_typeToKey = new Dictionary<ArtefactType, string>();

        foreach (var type in ArtefactModel.GetMonsters())
        {
            string key = TypeToKey(type);
            s_keyToType[key] = type;
            s_typeToKey[type] = key;
        }
    }

    /// <summary>
    /// Unlisted types use the fallback: the type name with "Color" replaced by "c_" and lowercased.
    /// ColorFrog is listed and maps to "frog", with no prefix.
    /// </summary>
    private static string TypeToKey(ArtefactType type)
    {
        switch(type)
        {
			case ArtefactType.Python:
				return "python";
            case ArtefactType.ColorPython:
                return "c_python";
            case ArtefactType.Monster1:
                return "monster1";
            case ArtefactType.ColorMonster1:
                return "c_monster1";
            case ArtefactType.Monster2:
                return "monster2";
            case ArtefactType.ColorMonster2:
                return "c_monster2";

		    case ArtefactType.ColorFrog:
			    return "frog";

		    case ArtefactType.Turtle:
			    return "turtle";
			    
		    case ArtefactType.Lizard:
			    return "lizard";
            case ArtefactType.ColorLizard:
                return "c_lizard";
			    
            case ArtefactType.Digger:
                return "digger";
            case ArtefactType.ColorDigger:
                return "c_digger";

            case ArtefactType.Horse:
                return "horse";
            case ArtefactType.ColorHorse:
                return "c_horse";
        }
		return type.ToString().Replace("Color","c_").ToLower();
    }
    #endregion
	/// <summary>
	/// For example, length 3 on a single-cell type becomes 1. Values of 1 or less are left
	/// unchanged.
	/// </summary>
	private void ValidateLength()
	{
		if(length > 1 && ! ArtefactModel.IsMultiCell(type))
		{
			length = 1;
		}
	}
	
	public void ChangeType(ArtefactType newType)
	{
		if(type != newType)
		{
			type = newType;
            ValidateLength();
            InitKeyLabel();
		}
	}
    public void InitKeyLabel()
    {
        key = s_typeToKey[type];
        // For example, ColorLizard gets the label "C.Lizard".
        label = type.ToString().Replace("Color", "C.");
    }
    public static ArtefactType KeyToType(string key)
    {
        // Unknown keys map to ColorMonster1.
        return s_keyToType.ContainsKey(key) ? s_keyToType[key] : ArtefactType.ColorMonster1;
    }
	
    public override string ToString()
    {
        return string.Format("[MonsterParam: type={0}, count={1}, length={2}]", type, count, length);
    }
    public string GetString()
    {
        return string.Format("{0}/{1}/{2}", key, count, length);
    }
	/// <summary>
	/// For example, "c_lizard/3" gives ColorLizard with count 3 and length 1. "x/abc/2" gives
	/// ColorMonster1 with count 1 and a requested length of 2, reduced to 1 if that type is not
	/// multi-cell. Resetting to 1 is needed because a failed TryParse leaves the out value at 0.
	/// </summary>
	public static MonsterParam FromString(string s)
	{
		string[] array = Regex.Split(s,"/");
        ArtefactType type = KeyToType(array[0].ToString());

        int count = 1;
        if (array.Length > 1 && !int.TryParse(array[1].ToString(), out count)) count = 1;

        int length = 1;
        if (array.Length > 2 && !int.TryParse(array[2].ToString(), out length)) length = 1;
		
		return new MonsterParam(type, count, length);
	}
}
