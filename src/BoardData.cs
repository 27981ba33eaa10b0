using System.Collections.Generic;
using System.Text;

/// <summary>
/// One level: its type and kind, size, cells, walls, flags and parameters. The level file is the
/// text of GetString, plain "key=value" lines each ending in '\n':
///   type, kind, rows, cols, generalView, noAutoCollect;
///   one "row=" line per board row, top row first, a digit per cell giving its modifiedType
///   (0 hole, 1 cell, 3 locking cell, 4 burning cell);
///   "cell=row/col/direction/spawnPoint/flag/plate/infoElement/cellShot/swirl" for each cell with
///   any of these set; "wall=row/col/leftWall/bottomWall" for each cell with a wall;
///   then the parameters (BoardDataParams). Row 0 is the bottom row.
/// </summary>
public class BoardData
{
	private string m_name;
	private GameType m_type;
	private GameKind m_kind;
	private int m_rows;
	private int m_cols;
	private bool m_isGeneralView;
	private bool m_isNoAutoCollect;
	private bool m_saved;
	private BoardDataParams m_parameters;
	private EditorCellModel[] m_cells;
	private EditorRoomModel[] m_rooms;

	public BoardData(GameType type, GameKind kind)
	{
		m_name = string.Empty;
		m_type = type;
		m_kind = kind;
		m_parameters = new BoardDataParams();
		m_cells = new EditorCellModel[0];
		m_rooms = new EditorRoomModel[0];
	}

	/// <summary>
	/// For a level read from a file: FromString then sets the type and kind.
	/// </summary>
	public BoardData(string name) : this(GameType.Lines, GameKind.Survival)
	{
		m_name = name;
	}

	public string name
	{
		get { return m_name; }
		set { m_name = value; }
	}

	public GameType type
	{
		get { return m_type; }
	}

	public GameKind kind
	{
		get { return m_kind; }
	}

	/// <summary>
	/// The folder code of the type and kind, as BoardDataFile names its folders: "LS", "SF" ...
	/// </summary>
	public string typeKindShortString
	{
		get { return m_type.ToString().Substring(0, 1).ToUpper() + m_kind.ToString().Substring(0, 1).ToUpper(); }
	}

	public string typeKindString
	{
		get { return m_type + " " + m_kind; }
	}

	public string fullName
	{
		get { return typeKindShortString + "/" + m_name; }
	}

	/// <summary>
	/// Setting the size keeps the cells that stay inside; new cells are plain cells without walls.
	/// </summary>
	public int rows
	{
		get { return m_rows; }
		set { Resize(value, m_cols); }
	}

	public int cols
	{
		get { return m_cols; }
		set { Resize(m_rows, value); }
	}

	public bool isGeneralView
	{
		get { return m_isGeneralView; }
		set { m_isGeneralView = value; }
	}

	public bool isNoAutoCollect
	{
		get { return m_isNoAutoCollect; }
		set { m_isNoAutoCollect = value; }
	}

	public bool saved
	{
		get { return m_saved; }
		set { m_saved = value; }
	}

	public BoardDataParams parameters
	{
		get { return m_parameters; }
	}

	public EditorCellModel GetCell(int row, int col)
	{
		return m_cells[row * m_cols + col];
	}

	public EditorRoomModel GetRoom(int row, int col)
	{
		return m_rooms[row * m_cols + col];
	}

	/// <summary>
	/// Stores a copy at the model's own row and column.
	/// </summary>
	public void SetCellModel(EditorCellModel cellModel)
	{
		m_cells[cellModel.row * m_cols + cellModel.col] = cellModel.Clone();
	}

	public void SetRoomModel(EditorRoomModel roomModel)
	{
		m_rooms[roomModel.row * m_cols + roomModel.col] = roomModel.Clone();
	}

	private void Resize(int rows, int cols)
	{
		EditorCellModel[] cells = new EditorCellModel[rows * cols];
		EditorRoomModel[] rooms = new EditorRoomModel[rows * cols];
		for (int row = 0; row < rows; row++)
		{
			for (int col = 0; col < cols; col++)
			{
				bool isOld = row < m_rows && col < m_cols;
				cells[row * cols + col] = isOld ? GetCell(row, col)
					: new EditorCellModel(row, col, CellType.Wall, Direction.None, 0, 0, 0, 0, 0);
				rooms[row * cols + col] = isOld ? GetRoom(row, col) : new EditorRoomModel(row, col, 0, 0);
			}
		}
		m_rows = rows;
		m_cols = cols;
		m_cells = cells;
		m_rooms = rooms;
	}

	public string GetString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("type=").Append(m_type).Append("\n");
		sb.Append("kind=").Append(m_kind).Append("\n");
		sb.Append("rows=").Append(m_rows).Append("\n");
		sb.Append("cols=").Append(m_cols).Append("\n");
		sb.Append("generalView=").Append(m_isGeneralView ? 1 : 0).Append("\n");
		sb.Append("noAutoCollect=").Append(m_isNoAutoCollect ? 1 : 0).Append("\n");
		for (int row = m_rows - 1; row >= 0; row--)
		{
			sb.Append("row=");
			for (int col = 0; col < m_cols; col++)
				sb.Append(GetCell(row, col).modifiedType);
			sb.Append("\n");
		}
		foreach (EditorCellModel cm in m_cells)
		{
			if (cm.direction != Direction.None || cm.spawnPoint != 0 || cm.flag != 0 || cm.plate != 0
				|| cm.infoElement != 0 || cm.cellShot.model != 0 || cm.cellSwirl.active)
			{
				sb.Append("cell=").Append(string.Join("/", new string[] { cm.row.ToString(), cm.col.ToString(),
					cm.direction.ToString(), cm.spawnPoint.ToString(), cm.flag.ToString(), cm.plate.ToString(),
					cm.infoElement.ToString(), cm.cellShot.model.ToString(), cm.cellSwirl.active ? "1" : "0" })).Append("\n");
			}
		}
		foreach (EditorRoomModel rm in m_rooms)
		{
			if (rm.leftWall != 0 || rm.bottomWall != 0)
			{
				sb.Append("wall=").Append(rm.row).Append("/").Append(rm.col).Append("/")
					.Append(rm.leftWall).Append("/").Append(rm.bottomWall).Append("\n");
			}
		}
		sb.Append(m_parameters.GetString());
		return sb.ToString();
	}

	/// <summary>
	/// Reads a level text written by GetString; the size comes before the rows, as written.
	/// </summary>
	public void FromString(string text)
	{
		int row = m_rows;
		foreach (string line in text.Split('\n'))
		{
			int index = line.IndexOf('=');
			if (index < 0)
				continue;
			string value = line.Substring(index + 1).Trim();
			string[] items = value.Split('/');
			switch (line.Substring(0, index).Trim())
			{
			case "type": m_type = Helper.ToEnum<GameType>(value); break;
			case "kind": m_kind = Helper.ToEnum<GameKind>(value); break;
			case "rows": rows = int.Parse(value); row = m_rows; break;
			case "cols": cols = int.Parse(value); break;
			case "generalView": m_isGeneralView = value == "1"; break;
			case "noAutoCollect": m_isNoAutoCollect = value == "1"; break;
			case "row":
				row--;
				for (int col = 0; col < m_cols && col < value.Length; col++)
					GetCell(row, col).modifiedType = value[col] - '0';
				break;
			case "cell":
				EditorCellModel cm = GetCell(int.Parse(items[0]), int.Parse(items[1]));
				cm.direction = Helper.ToEnum<Direction>(items[2]);
				cm.spawnPoint = int.Parse(items[3]);
				cm.flag = int.Parse(items[4]);
				cm.plate = int.Parse(items[5]);
				cm.infoElement = int.Parse(items[6]);
				cm.cellShot.model = int.Parse(items[7]);
				cm.cellSwirl.active = items[8] == "1";
				break;
			case "wall":
				EditorRoomModel rm = GetRoom(int.Parse(items[0]), int.Parse(items[1]));
				rm.leftWall = int.Parse(items[2]);
				rm.bottomWall = int.Parse(items[3]);
				break;
			}
		}
		m_parameters.FromString(text);
		m_saved = true;
	}
}
