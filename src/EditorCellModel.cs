/*
 * Holds the editable state of one board cell: grid position, type and modifier, direction,
 * tutorial markers, and shot and swirl data. Clone gives the board its own copy, ToDict and
 * FromDict convert to and from short-key dictionaries, and Clear turns the cell into a hole. Type
 * 0 means a hole and any other type counts as active.
 */
using UnityEngine;
using System.Collections.Generic;

public class EditorCellModel 
{
	/// <summary>
	/// Coordinates change only through Move, which the board calls when it swaps cells between
	/// slots.
	/// </summary>
	protected int m_row;
	protected int m_col;
	/// <summary>
	/// 0 is a hole and other values are active. m_modifier refines an active cell; see
	/// modifiedType.
	/// </summary>
	protected int m_type;
	protected int m_modifier;
	protected Direction m_direction;
	protected int m_flag;
	protected int m_plate;
	protected int m_infoElement;
	protected bool m_selected;

	protected int m_spawnPoint;
	protected int m_source;
	protected int m_target;

	protected CellShot m_cellShot;
	protected CellSwirl m_cellSwirl;

	/// <summary>
	/// Source and target start at 0 and the swirl starts inactive. cellShot only sets the shot's
	/// model value.
	/// </summary>
	public EditorCellModel(int row, int col, int type, Direction dir, int spawnPoint, int flag, int plate, int infoElement, int cellShot)
	{
		m_row = row;
		m_col = col;
		m_type = type;
		m_direction = dir;
		m_spawnPoint = spawnPoint;
		m_flag = flag;
		m_plate = plate;
		m_infoElement = infoElement;

		m_cellShot = new CellShot();
		m_cellShot.model = cellShot;
		m_cellSwirl = new CellSwirl();
	}

	public EditorCellModel Clone()
	{
		// Source and target are not passed to the constructor, so they are copied after it.
		EditorCellModel cm = new EditorCellModel(m_row, m_col, m_type, m_direction, m_spawnPoint, m_flag, m_plate, m_infoElement, m_cellShot.model);
		cm.m_modifier = m_modifier;
		cm.m_source = m_source;
		cm.m_target = m_target;
		cm.m_cellSwirl.active = m_cellSwirl.active;
		return cm;
	}

	public int row { get { return m_row; } }
	public int col { get { return m_col; } }
	public int type { get { return m_type; } set { m_type = value; } }
	public int spawnPoint { get { return m_spawnPoint; } set { m_spawnPoint = value; } }
	public int source { get { return m_source; } set { m_source = value; } }
	public int target { get { return m_target; } set { m_target = value; } }

	public int modifier { get { return m_modifier; } set { m_modifier = value; } } 
	public int flag { get { return m_flag; } set { m_flag = value; } }
	public int plate { get { return m_plate; } set { m_plate = value; } }
	public int infoElement { get { return m_infoElement; } set { m_infoElement = value; } }

	public bool isBurning { get { return m_modifier == 4; }}
	public bool isLocking { get { return m_modifier == 3; }}

	public Direction direction { get { return m_direction; } set { m_direction = value; } }
	public bool isMoving { get { return  m_direction == Direction.None; } }

	public CellShot cellShot { get { return m_cellShot;  } }
	public CellSwirl cellSwirl { get { return m_cellSwirl; } }
		
	/// <summary>
	/// Folds type and modifier into one code. Reading gives 0 for a hole, the modifier (3 locking,
	/// 4 burning) for an active cell that has one, and the type otherwise. Writing 0 or 1 sets the
	/// type and clears the modifier. Any other value makes the cell active and keeps only 3 or 4,
	/// so writing 2 reads back as 1.
	/// </summary>
	public int modifiedType {
		get {
			int type = m_type;
			if (type != 0 && m_modifier != 0)
			{
				type = m_modifier;
			}
			return type;
		}
		set {
			if (value == 1 || value == 0)
			{
				m_type = value;
				m_modifier = 0;	
			}
			else
			{
				m_type = 1;
				m_modifier = value;
				if (m_modifier != 3 && m_modifier != 4)
					m_modifier = 0;
			}
		}
	}

	/// <summary>
	/// Only updates the coordinates. The board's MoveCell swaps the views to match.
	/// </summary>
	public void Move(int newRow, int newCol)
	{
		m_row = newRow;
		m_col = newCol;
	}

	public bool IsHole()
	{
		return m_type == 0;
	}
	public bool IsActive()
	{
		return m_type != 0;
	}

	public bool IsForBall()
	{
		return m_type != 0;
	}

	public bool IsForNewBall()
	{
		return m_type != 0;
	}

	public override string ToString ()
	{
		return string.Format ("[EditorCellModel: m_row={0}, m_col={1}, m_type={2}, m_direction={3},  m_modifier={4}, m_spawnPoint={5}, m_swirl={6}", m_row, m_col, m_type, m_direction, m_modifier, m_spawnPoint, m_cellSwirl.active);
	}
		
	/// <summary>
	/// Row, column and type are always written. Other fields are written only when non-zero, the
	/// direction as its enum name and the swirl as 1.
	/// </summary>
	public IDictionary<string, object> ToDict()
	{
		IDictionary<string, object> dict = new Dictionary<string, object>();

		dict["r"] = m_row;
		dict["c"] = m_col;
		dict["t"] = m_type;

		if (m_modifier != 0)
			dict["m"] = m_modifier;
		if(m_direction != Direction.None)
			dict["dir"] = m_direction.ToString();
		if(m_flag != 0)
			dict["f"] = m_flag;
		if (m_plate != 0)
			dict["p"] = m_plate;
		if (m_spawnPoint != 0)
			dict["sp"] = m_spawnPoint;
		if (m_source != 0)
			dict["src"] = m_source;
		if (m_target != 0)
			dict["trg"] = m_target;
		if (m_infoElement != 0)
			dict["ie"] = m_infoElement;
		if (m_cellSwirl.active)
			dict ["sw"] = 1;

		return dict;
	}

	/// <summary>
	/// Every field except row and column is overwritten, and a missing key means its default, so a
	/// dict from ToDict restores the cell fully. A missing type defaults to 1, an active cell. The
	/// position stays that of the cell the caller chose.
	/// </summary>
	public void FromDict(IDictionary<string, object> dict)
	{
		m_type = dict.ContainsKey ("t") ? Helper.ToInt(dict ["t"]) : 1;
		m_modifier = dict.ContainsKey ("m") ? Helper.ToInt (dict ["m"]) : 0;
		m_direction = dict.ContainsKey ("dir") ? Helper.ToEnum<Direction> (dict ["dir"].ToString ()) : Direction.None;
		m_spawnPoint = dict.ContainsKey ("sp") ? Helper.ToInt (dict ["sp"]) : 0;
		m_source = dict.ContainsKey ("src") ? Helper.ToInt (dict ["src"]) : 0;
		m_target = dict.ContainsKey ("trg") ? Helper.ToInt (dict ["trg"]) : 0;
		m_flag = dict.ContainsKey ("f") ? Helper.ToInt (dict ["f"]) : 0;
		m_plate = dict.ContainsKey ("p") ? Helper.ToInt (dict ["p"] ) : 0;
		m_infoElement = dict.ContainsKey ("ie") ? Helper.ToInt (dict ["ie"]) : 0;
		m_cellSwirl.active = dict.ContainsKey ("sw") && Helper.ToInt (dict ["sw"]) == 1;
	}

	/// <summary>
	/// Makes the cell a hole with every marker reset. Row, column and the shot are kept.
	/// </summary>
	public void Clear()
	{
		m_type = 0;
		m_modifier = 0;
		m_direction = Direction.None;
		m_spawnPoint = 0;
		m_source = 0;
		m_target = 0;
		m_flag = 0;	
		m_plate = 0;
		m_infoElement = 0;
		m_cellSwirl.active = false;
	}
}
