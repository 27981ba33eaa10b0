using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The game board's cells (BoardCells): built from a level text, arrow groups sliding and turning, the saved cells
/// coming back, on a bare board.
/// </summary>
[Collection("Engine")]
public class BoardCellsTests
{
	/// <summary>The bare board of BoardBallsTests.</summary>
	static BoardCells MakeBoard(string level, out BoardBalls balls)
	{
		balls = BoardBallsTests.MakeBoard(level);
		return balls.boardCells;
	}

	const string Head = "type=Shapes\nkind=Plates\n";

	[Fact]
	public void ShippedFormatLevel_BuildsTheCellsAndWallsItDescribes()
	{
		BoardBalls balls;
		BoardCells cells = MakeBoard(Head + "rows=3\ncols=4\nrow=0111\nrow=1111\nrow=1411\n"
			+ "cell=1/2/None/3/1/0/0/0/0\ncell=2/3/None/0/0/1/0/0/1\nwall=1/1/1/0\nwall=2/2/0/1\n", out balls);

		// rows are listed top first, so the hole of the first row is row 2 and the burning cell is on row 0
		Assert.True(cells.GetCellModel(2, 0).IsHole());
		Assert.False(cells.GetCell(2, 0).gameObject.activeSelf);
		Assert.True(cells.GetCellModel(0, 1).isBurning);
		Assert.Equal(1, cells.fireCellCount);
		CellModel flagCell = cells.GetCellModel(1, 2);
		Assert.True(flagCell.flag && ! flagCell.plate && flagCell.spawnPoint == CellModel.PLATE_SPAWN_POINT);
		Assert.True(cells.GetCellModel(2, 3).plate && cells.GetCellModel(2, 3).cellSwirl.active);
		Assert.Equal(new[] { 2, 3 }, new[] { cells.GetCell(2, 3).model.row, cells.GetCell(2, 3).model.col });

		Assert.Equal(1, cells.GetRoomModel(1, 1).leftWall);
		Assert.NotNull(cells.GetRoomModel(1, 1).leftWallView);
		Assert.NotNull(cells.GetRoomModel(2, 2).bottomWallView);
		Assert.Null(cells.GetRoomModel(1, 2).leftWallView);
		Assert.Null(cells.GetRoomModel(1, 1).bottomWallView);

		// row 0 at the bottom, the grid centred on the board, the wall halfway between its two cells
		Vector3 first = cells.GetLocalPosition(0, 0), last = cells.GetLocalPosition(2, 3);
		Assert.True(first.y < last.y && first.x < last.x);
		Assert.Equal(0f, first.x + last.x, 4);
		Assert.Equal(0f, first.y + last.y, 4);
		Vector3 wall = cells.GetRoomModel(1, 1).leftWallView.transform.localPosition;
		Assert.Equal((cells.GetLocalPosition(1, 0).x + cells.GetLocalPosition(1, 1).x) * 0.5f, wall.x, 4);
		Assert.Equal(3, new List<CellView>(cells.GetAdjacentCellViews(0, 0)).Count);
		Assert.True(cells.ambientSize >= cells.GetLocalPosition(0, 3).x - first.x);
	}

	[Fact]
	public void ArrowGroup_SlidesOneCell_AndTurnsAtAWallOrTheEdge()
	{
		BoardBalls balls;
		BoardCells cells = MakeBoard(Head + "rows=2\ncols=5\nrow=11111\nrow=11000\n"
			+ "cell=0/0/Right/0/0/0/0/0/0\ncell=0/1/Right/0/0/0/0/0/0\nwall=0/4/1/0\n", out balls);

		Assert.True(cells.MoveCells(balls));
		Assert.Equal(".>>..", Row0(cells));
		Assert.Equal(cells.GetLocalPosition(0, 0), cells.GetCell(0, 0).transform.localPosition);
		Assert.True(cells.MoveCells(balls));
		Assert.Equal("..>>.", Row0(cells));
		// the wall between columns 3 and 4 stops it: the group turns round and slides back
		Assert.True(cells.MoveCells(balls));
		Assert.Equal(".<<..", Row0(cells));

		// a lone arrow between the edge and a plain cell turns but cannot move
		cells = MakeBoard(Head + "rows=1\ncols=2\nrow=11\ncell=0/0/Left/0/0/0/0/0/0\n", out balls);
		Assert.False(cells.MoveCells(balls));
		Assert.Equal(Direction.Right, cells.GetCellModel(0, 0).direction);
	}

	/// <summary>Row 0 of a 5-column board: '.' a hole, '>' or '<' an arrow, 'o' a plain cell.</summary>
	static string Row0(BoardCells cells)
	{
		string s = "";
		for (int col = 0; col < 5; col++)
		{
			CellModel cm = cells.GetCellModel(0, col);
			Assert.Equal(col, cm.col);
			s += cm.IsHole() ? "." : cm.direction == Direction.Right ? ">" : cm.direction == Direction.Left ? "<" : "o";
		}
		return s;
	}

	[Fact]
	public void SavedBoard_CellsComeBackFromDict()
	{
		string level = Head + "rows=2\ncols=5\nrow=11111\nrow=11000\n"
			+ "cell=0/0/Right/0/0/0/0/0/0\ncell=0/1/Right/0/0/0/0/0/0\ncell=1/0/None/0/0/1/0/0/0\ncell=1/4/None/0/0/0/0/0/1\n";
		BoardBalls balls;
		BoardCells cells = MakeBoard(level, out balls);
		cells.MoveCells(balls);
		cells.GetCellModel(1, 0).plate = false;
		cells.GetCellModel(1, 2).flag = true;
		cells.GetCellModel(0, 2).modifier = 4;
		string saved = MiniJSON.Json.Serialize(cells.ToDict());

		cells = MakeBoard(level, out balls);
		cells.FromDict((IDictionary<string, object>)MiniJSON.Json.Deserialize(saved));
		cells.InitFlagsAndPlates();

		Assert.Equal(".>>..", Row0(cells));
		Assert.True(cells.GetCellModel(0, 2).isBurning);
		Assert.False(cells.GetCellModel(0, 0).isBurning);
		Assert.False(cells.GetCell(0, 0).gameObject.activeSelf);
		Assert.False(cells.GetCellModel(1, 0).plate);
		Assert.True(cells.GetCellModel(1, 2).flag);
		Assert.True(cells.GetCellModel(1, 4).cellSwirl.active);
		Assert.Same(cells.GetCellModel(0, 2), cells.GetCell(0, 2).model);
		// the groups are made again from the restored places
		Assert.True(cells.MoveCells(balls));
		Assert.Equal("..>>.", Row0(cells));
	}

	[Fact]
	public void TutorialStep_MarksItsCells_AndTheNextStepClearsThem()
	{
		BoardBalls balls;
		BoardCells cells = MakeBoard(Head + "rows=2\ncols=3\nrow=111\nrow=111\n", out balls);
		cells.UpdateFromTutorial(new List<object> {
			new Dictionary<string, object> { { "r", 0L }, { "c", 0L }, { "t", 1L }, { "src", 1L } },
			new Dictionary<string, object> { { "r", 1L }, { "c", 2L }, { "t", 1L }, { "trg", 1L }, { "p", 1L } },
			new Dictionary<string, object> { { "r", 1L }, { "c", 0L }, { "t", 1L }, { "ie", 1L } } });

		Assert.Same(cells.GetCellModel(0, 0), cells.GetCellTutorSource());
		Assert.True(cells.ShowTutorTarget(false));
		Assert.True(cells.GetCellModel(1, 2).plate);
		Assert.Same(cells.GetCell(1, 0), cells.GetGameInfoCell(GameInfoElement.Cell));

		cells.UpdateFromTutorial(null);
		Assert.Null(cells.GetCellTutorSource());
		Assert.False(cells.ShowTutorTarget(false));
		Assert.False(cells.GetCellModel(1, 2).plate);
		Assert.Null(cells.GetGameInfoCell(GameInfoElement.Cell));
	}

	[Fact]
	public void EmitPlates_FillsPlateSpawnPointsUpToThePlatesLeft_ElseAnyFreeCell()
	{
		BoardBalls balls;
		BoardCells cells = MakeBoard(Head + "rows=1\ncols=5\nrow=11111\ncell=0/0/None/0/0/1/0/0/0\n"
			+ "cell=0/1/None/3/0/0/0/0/0\ncell=0/2/None/3/1/0/0/0/0\n", out balls);
		cells.EmitPlates(3);
		// the level's plate counts; the flagged spawn point and the cells without one get none
		Assert.Equal("pp...", Plates(cells));
		cells.EmitPlates(1);
		Assert.Equal("pp...", Plates(cells));

		cells = MakeBoard(Head + "rows=1\ncols=5\nrow=11011\n", out balls);
		cells.EmitPlates(2);
		Assert.Equal(2, Plates(cells).Replace(".", "").Length);
		Assert.Equal('.', Plates(cells)[2]);
	}

	static string Plates(BoardCells cells)
	{
		string s = "";
		for (int col = 0; col < 5; col++)
			s += cells.GetCellModel(0, col).plate ? "p" : ".";
		return s;
	}
}
