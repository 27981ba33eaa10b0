using System;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// The figures of the Figures levels: one shape per FType key, the random pick, and finding a figure in a group of
/// board cells.
/// </summary>
public class FiguresTests
{
	[Fact]
	public void EveryFTypeKey_GivesAConnectedMatrixOfItsSize_AndFromKeyKeepsTheKey()
	{
		FigureGenerator generator = new FigureGenerator();
		foreach (string key in Enum.GetNames(typeof(FType)))
		{
			FMatrix m = new Figures().GetFMatrix(key);
			Assert.Equal(int.Parse(key.Substring(1)), m.count);
			Assert.Equal(key, generator.FromKey(key).key);

			// distinct cells, joined side to side, the corner at row 0 / col 0
			HashSet<int> cells = new HashSet<int>();
			int minRow = 9, minCol = 9;
			for (int i = 0; i < m.count; i++)
			{
				int row, col;
				m.GetPos(i, out row, out col);
				Assert.True(cells.Add(row * 100 + col), key);
				minRow = Math.Min(minRow, row);
				minCol = Math.Min(minCol, col);
			}
			Assert.Equal(new[] { 0, 0 }, new[] { minRow, minCol });
			HashSet<int> reached = new HashSet<int>();
			Stack<int> open = new Stack<int>();
			open.Push(FirstCell(m));
			while (open.Count > 0)
			{
				int c = open.Pop();
				if (cells.Contains(c) && reached.Add(c))
				{
					open.Push(c + 1); open.Push(c - 1); open.Push(c + 100); open.Push(c - 100);
				}
			}
			Assert.Equal(m.count, reached.Count);
			Assert.NotNull(m.FindIn(Positions(m), true));
		}
		Assert.Null(generator.FromKey("Q9"));
		Assert.Null(new Figures().GetFMatrix(null));
	}

	static int FirstCell(FMatrix m)
	{
		int row, col;
		m.GetPos(0, out row, out col);
		return row * 100 + col;
	}

	static IList<GamePos> Positions(FMatrix m)
	{
		List<GamePos> list = new List<GamePos>();
		for (int i = 0; i < m.count; i++)
		{
			int row, col;
			m.GetPos(i, out row, out col);
			list.Add(new GamePos(row + 3, col + 2));
		}
		return list;
	}

	[Fact]
	public void FindIn_TakesTurnsAndMirrorImages_StrictWantsTheFigureAlone()
	{
		FMatrix l4 = new Figures().GetFMatrix("L4");
		// the L turned a quarter and mirrored: a column of three with a foot to the left at the bottom
		List<GamePos> chain = new List<GamePos> { new GamePos(5, 4), new GamePos(6, 4), new GamePos(7, 4), new GamePos(5, 3) };
		Assert.Equal(4, l4.FindIn(chain, true).Count);

		chain.Add(new GamePos(4, 3));
		Assert.Null(l4.FindIn(chain, true));
		IList<GamePos> found = l4.FindIn(chain, false);
		Assert.Equal(4, found.Count);
		Assert.DoesNotContain(chain[4], found);

		// a straight line of four is not an L, and a group smaller than the figure holds none
		List<GamePos> line = new List<GamePos> { new GamePos(0, 0), new GamePos(0, 1), new GamePos(0, 2), new GamePos(0, 3) };
		Assert.Null(l4.FindIn(line, false));
		Assert.Null(l4.FindIn(line.GetRange(0, 3), false));
	}

	[Fact]
	public void RandomFigure_SizeFollowsDifficultyAndStrictness()
	{
		FigureGenerator generator = new FigureGenerator();
		for (int i = 0; i < 60; i++)
		{
			Assert.InRange(generator.GetRandomFigure(0, true, true).count, 3, 4);
			Assert.InRange(generator.GetRandomFigure(0, true, false).count, 5, 6);
			Assert.InRange(generator.GetRandomFigure(10, false, false).count, 3, 7);
		}
	}
}
