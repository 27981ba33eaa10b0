/*
 * Holds the state of one board cell: position, type, modifier, moving direction, flag, plate,
 * spawn point, shot and swirl data, plus highlight, tutor and editor fields. Query methods decide
 * what a cell may hold. ToDict and FromDict convert the mutable state to and from a compact
 * string-keyed dictionary whose layout depends on whether the cell has a direction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CellModel {
	// types for spawnPoint
	public const int FREE_SPAWN_POINT = 0;
	public const int SPAWN_POINT = 1;
	public const int MONSTER_SPAWN_POINT = 2;
	public const int PLATE_SPAWN_POINT = 3;
	public const int ARTEFACT_DIGGER_SPAWN_POINT = 4;
	public const int ARTEFACT_DRAGON_SPAWN_POINT = 5;

	// cell values
	protected int m_row;
	protected int m_col;
	protected int m_type;
	protected int m_modifier;
	protected Direction m_direction;
	protected bool m_flag;
	protected bool m_plate;
	protected int m_spawnPoint;
	protected CellShot m_cellShot;
	protected CellSwirl m_cellSwirl;

	// tutor only
	protected int m_tutorSource;
	protected int m_tutorTarget;

	// info editor only
	protected int m_infoElement;

	// selection editor only
	protected bool m_selected;

	public CellModel(int row, int col, int type, Direction dir, int spawnPoint, int modifier, int cellShot) {
		m_row = row;
		m_col = col;
		m_type = type;
		m_direction = dir;
		m_spawnPoint = spawnPoint;
		m_modifier = modifier;
		// Every cell gets its own shot and swirl objects, so those properties are never null.
		m_cellShot = new CellShot();
		m_cellShot.model = cellShot;
		m_cellSwirl = new CellSwirl();
	}

	/// <summary>
	/// Copies the editor cell's values through the main constructor; flag and plate are left false.
	/// </summary>
	public CellModel(EditorCellModel eCellModel) : this(eCellModel.row, eCellModel.col, eCellModel.type, eCellModel.direction, eCellModel.spawnPoint, eCellModel.modifier, eCellModel.cellShot.model) {
	}

	// get/set
	public int row {
		get { return m_row; }
	}
	public int col {
		get { return m_col; }
	}
	public int type {
		get { return m_type; }
		set { m_type = value; }
	}
	public int modifier {
		get { return m_modifier; }
		set { m_modifier = value; }
	}
	public int spawnPoint {
		get { return m_spawnPoint; }
		set { m_spawnPoint = value; }
	}
	public bool flag {
		get { return m_flag; }
		set { m_flag = value; }
	}
	public bool plate {
		get { return m_plate; }
		set { m_plate = value; }
	}
	public bool highlighted {
		get;
		set;
	}
	public bool highlightShape {
		get;
		set;
	}
	public bool highlightShapeLong {
		get;
		set;
	}
	public bool highlightComboShape {
		get;
		set;
	}
	public bool highlightCountedShape {
		get;
		set;
	}
	public bool highlightDelayedShape {
		get;
		set;
	}
	public bool isBurning {
		// Modifier 4 marks burning and 3 marks locking; a cell can be only one of these because
		// both read the same field.
		get { return m_modifier == 4; }
	}
	public bool isLocking {
		get { return m_modifier == 3; }
	}
	public Direction direction {
		get { return m_direction; }
		set { m_direction = value; }
	}
	public bool isMoving {
		get { return m_direction != Direction.None; }
	}
	public CellShot cellShot {
		get { return m_cellShot; }
	}
	public CellSwirl cellSwirl {
		get { return m_cellSwirl; }
	}
	public int tutorSource {
		get { return m_tutorSource; }
		set { m_tutorSource = value; }
	}
	
	public int tutorTarget {
		get { return m_tutorTarget; }
		set { m_tutorTarget = value; }
	}
	
	public int infoElement {
		get { return m_infoElement; }
		set { m_infoElement = value; }
	}
	
	// logic
	public void Move(int newRow, int newCol) {
		m_row = newRow;
		m_col = newCol;
	}

	public bool selected {
		get { return m_selected; }
		set {
			// Any assignment, true or false, also clears the highlight.
			highlighted = false;
			m_selected = value;
		}
	}

	/// <summary>
	/// Type 0 is a hole; every other type counts as an active cell.
	/// </summary>
	public bool IsHole() {
		return m_type == 0;
	}
	
	public bool IsActive() {
		return m_type != 0;
	}

	public bool IsForNewBall(int spawnPointType) {
		// For example, with FREE_SPAWN_POINT any active unflagged cell qualifies, while with
		// MONSTER_SPAWN_POINT a cell whose spawnPoint is 1 is rejected.
		return m_type != 0 && !m_flag && (spawnPointType == FREE_SPAWN_POINT || m_spawnPoint == spawnPointType);
	}
	
	public bool IsForMovingArtefact() {
		return m_type != 0 && !m_flag;
	}
	
	public bool IsForBall() {
		return m_type != 0;
	}
	
	// debug
	public override string ToString() {
		return string.Format("[CellModel: m_row={0}, m_col={1}, m_type={2}, m_direction={3} m_modifier={4}, m_flag={5}, m_plate={6}, m_shot={7}, m_swirl={8}]", m_row, m_col, m_type, m_direction, m_modifier, m_flag, m_plate, m_cellShot.model, m_cellSwirl.active);
	}
	
	// serialize/deserialize
	public IDictionary<string, object> ToDict() {
		IDictionary<string, object> dict = new Dictionary<string, object>();

		// full definition only for cell with active arrow
		if (m_direction != Direction.None) { // fast full check
			FullToDict(dict);
		} else { // short info
			dict["r"] = m_row;
			dict["c"] = m_col;
			if (m_flag) {
				dict["f"] = 1;
			}
			if (m_plate) {
				dict["p"] = 1;
			}
			if (m_cellSwirl.active) {
				dict["sw"] = 1;
			}
		}

		return dict;
	}

	void FullToDict(IDictionary<string, object> dict) {
		dict["r"] = m_row;
		dict["c"] = m_col;
		// Zero and false values are omitted, so a missing key on read means the default.
		if (m_type != 0) {
			dict["t"] = m_type;
		}
		if (m_modifier != 0) {
			dict["m"] = m_modifier;
		}
		if (m_direction != Direction.None) {
			dict["dir"] = m_direction.ToString();
		}
		if (m_flag) {
			dict["f"] = 1;
		}
		if (m_plate) {
			dict["p"] = 1;
		}
		if (m_cellSwirl.active) {
			dict["sw"] = 1;
		}
		if (m_spawnPoint != 0) {
			dict["sp"] = m_spawnPoint;
		}
	}

	public void FromDict(IDictionary<string, object> d) {
		// The "dir" key marks a full entry; a short entry leaves type, modifier, spawn point and
		// direction as they were. Row and column are never read here.
		bool isfull = d.ContainsKey("dir");
		if (isfull) {
			m_type = d.ContainsKey("t") ? Helper.ToInt(d["t"]) : 0;
			m_modifier = d.ContainsKey("m") ? Helper.ToInt(d["m"]) : 0;
			m_spawnPoint = d.ContainsKey("sp") ? Helper.ToInt(d["sp"]) : 0;
			m_direction = d.ContainsKey("dir") ? Helper.ToEnum<Direction>(d["dir"].ToString()) : Direction.None;
		}
		// Flag and plate are true whenever the key exists, whatever its value, while swirl needs
		// the value 1.
		m_flag = d.ContainsKey("f");
		m_plate = d.ContainsKey("p");
		m_cellSwirl.active = d.ContainsKey("sw") && Helper.ToInt(d["sw"]) == 1;
	}

	// info editor
	public string tooltip {
		get {
			string info = string.Empty;

			// Burning and locking are exclusive, and only the first matching spawn, shot or swirl
			// case adds a sentence, so a spawn-point cell never mentions its shot.
			if (isBurning) {
				info += "Ball on this cell does not counted as collected and does not touches neghbour artefacts and monsters. ";
			} else if (isLocking) {
				info += "Ball on this cell can not be moved to another cell. ";
			}

			if (m_flag) {
				info += "Flag on this cell makes it not accessible for new balls and for new and moving artefacts and monsters. ";
			}

			if (m_plate) {
				info += "Plate on this cell must be collected by chain on this cell. ";
			}

			if (m_spawnPoint == SPAWN_POINT) {
				info += "This cell is place for new ball. ";
			} else if (m_spawnPoint == MONSTER_SPAWN_POINT) {
				info += "This cell is place for new monster. ";
			} else if (m_spawnPoint == PLATE_SPAWN_POINT) {
				info += "This cell is place for new plate. ";
			} else if (m_cellShot.model > 0) {
				info += "This cell collect all in all pointed directions after collecting a shape with one colorine on it.";
			} else if (m_cellSwirl.active) {
				info += "This cell collect all 5x5 area after collecting a shape with one colorine on it.";
			}

			return info;
		}
	}
}
