/// <summary>
/// A board cell as row and column (row 0 is the bottom row); a class, so a path step can be null.
/// </summary>
public class GamePos
{
	private int m_row;
	private int m_col;

	public GamePos(int row, int col)
	{
		m_row = row;
		m_col = col;
	}

	public int row
	{
		get { return m_row; }
	}

	public int col
	{
		get { return m_col; }
	}
}
