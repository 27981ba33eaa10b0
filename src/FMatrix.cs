using System.Collections.Generic;

/// <summary>
/// A figure of the Figures levels: its key (an FType name) and its cells as row and column, with
/// the smallest row and column 0 (row 0 is drawn on top). A group of board cells holds the figure
/// turned or mirrored too: FType names one shape of each mirror pair (L4, no J4).
/// </summary>
public class FMatrix
{
	private string m_key;
	private IList<GamePos> m_cells;

	public FMatrix(string key, IList<GamePos> cells)
	{
		m_key = key;
		m_cells = cells;
	}

	public string key
	{
		get { return m_key; }
	}

	public int count
	{
		get { return m_cells.Count; }
	}

	public void GetPos(int i, out int row, out int col)
	{
		row = m_cells[i].row;
		col = m_cells[i].col;
	}

	/// <summary>
	/// The cells of the given group that form the figure in any of its 8 turns and mirror images,
	/// or null. Strict: the group must be the figure and nothing more; otherwise it may hold more
	/// cells around the figure.
	/// </summary>
	public IList<GamePos> FindIn(IList<GamePos> cells, bool strict)
	{
		if (strict ? cells.Count != count : cells.Count < count)
			return null;

		// Board rows and columns stay far below 512, so row * 1024 + col tells cells apart even
		// for the negative columns a shifted figure may reach.
		Dictionary<int, GamePos> lookup = new Dictionary<int, GamePos>();
		foreach (GamePos pos in cells)
			lookup[pos.row * 1024 + pos.col] = pos;

		int[] rows = new int[count];
		int[] cols = new int[count];
		for (int mirror = 0; mirror < 2; mirror++)
		{
			for (int i = 0; i < count; i++)
			{
				rows[i] = m_cells[i].row;
				cols[i] = mirror == 0 ? m_cells[i].col : -m_cells[i].col;
			}
			for (int turn = 0; turn < 4; turn++)
			{
				// A quarter turn maps (row, col) to (col, -row).
				for (int i = 0; i < count; i++)
				{
					int row = rows[i];
					rows[i] = cols[i];
					cols[i] = -row;
				}

				// Each group cell in turn is tried as the place of the figure's first cell.
				foreach (GamePos anchor in cells)
				{
					List<GamePos> found = new List<GamePos>();
					for (int i = 0; i < count; i++)
					{
						GamePos pos;
						if (! lookup.TryGetValue((anchor.row + rows[i] - rows[0]) * 1024 + anchor.col + cols[i] - cols[0], out pos))
							break;
						found.Add(pos);
					}
					if (found.Count == count)
						return found;
				}
			}
		}
		return null;
	}
}
