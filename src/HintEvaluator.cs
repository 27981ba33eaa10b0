/*
 * Picks a hint move as a pair of cells: a cell holding a movable ball, and an empty active cell
 * that the ball can reach by a path from Balls.GetGeneralPath. Evaluate first groups the
 * chain-building balls by colour, with wildcard balls joining every group. It then ranks the
 * groups and the balls inside each group by priority, and tries three searches in turn across all
 * groups: a move that forms a connected trio, a move that makes a new same-group pair, and any
 * reachable move. The first search that succeeds ends the evaluation. The singleTargets cache is
 * reset at the start of each Evaluate call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class HintEvaluator {
	private readonly BoardData Board;
	private readonly BoardCells Cells;
	private readonly BoardBalls Balls;
	/// <summary>
	/// Empty active cells that count as priority places. FindSingleMove fills this lazily and then
	/// shares it across every colour group in the same Evaluate call.
	/// </summary>
	private IList<GamePos> singleTargets;
	public HintEvaluator(BoardData boarddata, BoardCells boardcells, BoardBalls boardballs) {
		Board = boarddata;
		Cells = boardcells;
		Balls = boardballs;
	}
	/// <summary>
	/// Paired by index, the offsets give the four orthogonal neighbours: up, down, left and right.
	/// </summary>
	private static int[] OFFSET_ROW = new int[] { -1, 1, 0, 0 };
	private static int[] OFFSET_COL = new int[] { 0, 0, -1, 1 };
	/// <summary>
	/// Both outputs stay null when there are no ball slots or no search finds a move. Because each
	/// loop returns on its first success, a trio move of any colour wins over a pair move of the
	/// best colour.
	/// </summary>
	public void Evaluate(out CellModel cellSrc, out CellModel cellDst) {
		cellSrc = null; cellDst = null;
		singleTargets = null;
		BallModel[] slots = Balls.GetBallSlots();
		if (slots == null) {
			return;
		}
		// A ball with hasAllColorTypes is added to every list, so it can be tried once per colour.
		IList<BallModel>[] colorballsList = new IList<BallModel>[BallColors.Count];
		for (int color = colorballsList.Length - 1; color > -1; color--) {
			FindColoredBalls(slots, color, ref colorballsList[color]);
		}
		ArrangeColorsByPriority(colorballsList);
		foreach (IList<BallModel> colorballs in colorballsList) {
			ArrangeBallsByPriority(colorballs);
		}
		foreach (IList<BallModel> colorballs in colorballsList) {
			if (FindShapeMove(colorballs, ref cellSrc, ref cellDst)) {
				return;
			}
		}
		foreach (IList<BallModel> colorballs in colorballsList) {
			if (FindPairMove(colorballs, ref cellSrc, ref cellDst)) {
				return;
			}
		}
		foreach (IList<BallModel> colorballs in colorballsList) {
			if (FindSingleMove(colorballs, ref cellSrc, ref cellDst)) {
				return;
			}
		}
	}
	/// <summary>
	/// Only non-null balls with isChainBuilder set are collected; the ref list is replaced, not
	/// appended to.
	/// </summary>
	private void FindColoredBalls(BallModel[] slots, int color, ref IList<BallModel> colorballs) {
		colorballs = new List<BallModel>();
		foreach (BallModel ball in slots) {
			if (ball != null && ball.isChainBuilder) {
				if (ball.colorType == color || ball.hasAllColorTypes) {
					colorballs.Add(ball);
				}
			}
		}
	}
	private static void Swap<T>(ref T A, ref T B) {
		T tmp = A;
		A = B;
		B = tmp;
	}
	/// <summary>
	/// Each group scores its ball count, plus one per priority ball, plus one per ball beside an
	/// empty plate cell, minus one per ball with a same-colour or negative-colour neighbour. For
	/// example, three balls (an artefact, one beside an empty plate, one touching a match) score
	/// 3+1+1-1=4.
	/// </summary>
	private void ArrangeColorsByPriority(IList<BallModel>[] colorballsList) {
		int[] colorcounts = new int[colorballsList.Length];
		for (int idx = colorballsList.Length - 1; idx > -1; idx--) {
			IList<BallModel> colorballs = colorballsList[idx];
			colorcounts[idx] = colorballs.Count;
			foreach (BallModel ball in colorballs) {
				if (IsPriorityBall(ball)) {
					colorcounts[idx] += 1;
				}
				if (HasAdjacentOpenPlate(ball.row, ball.col)) {
					colorcounts[idx] += 1;
				}
				if (HasAdjacentPriority(ball)) {
					colorcounts[idx]--;
				}
			}
		}
		// This gnome sort orders the scores from highest to lowest, and the strict comparison
		// keeps equal scores in their original order. Scores [2,5,3] become [5,2,3] and then
		// [5,3,2].
		int i = 1;
		int count = colorballsList.Length;
		while (i < count) {
			if (colorcounts[i] > colorcounts[i - 1]) {
				Swap(ref colorballsList[i], ref colorballsList[i - 1]);
				Swap(ref colorcounts[i], ref colorcounts[i - 1]);
				if (i > 1) {
					i--;
				}
			} else {
				i++;
			}
		}
	}
	/// <summary>
	/// Partitions the list in place so that priority balls, or balls with a matching neighbour,
	/// come first; order within each part is not kept. The searches take movers from the back and
	/// targets from the front, so plain balls are moved towards priority ones first.
	/// </summary>
	private void ArrangeBallsByPriority(IList<BallModel> colorballs) {
		int right = colorballs.Count - 1;
		int left = 0;
		while (right > left) {
			BallModel ball = colorballs[right];
			if (IsPriorityBall(ball) || HasAdjacentPriority(ball)) {
				colorballs[right] = colorballs[left];
				colorballs[left] = ball;
				left++;
			} else {
				right--;
			}
		}
	}
	/// <summary>
	/// A neighbour with a negative colorType counts as a match for a ball of any colour.
	/// </summary>
	private bool HasAdjacentPriority(BallModel ball) {
		GamePos[] adjacent = GetAdjacent(ball.row, ball.col);
		foreach (GamePos pos in adjacent) {
			if (!IsValidPos(pos.row, pos.col)) {
				continue;
			}
			BallModel adjball = Balls.GetBallModel(pos.row, pos.col);
			if (adjball == null) {
				continue;
			}
			if (adjball.colorType < 0 || adjball.colorType == ball.colorType) {
				return true;
			}
		}
		return false;
	}
	private bool IsPriorityBall(BallModel ball) {
		if (ball is ArtefactModel) return true;
		if (IsPriorityBallPlace(ball.row, ball.col)) {
			return true;
		}
		return false;
	}
	private bool IsValidPos(int row, int col) {
		return row > -1 && row < Board.rows && col > -1 && col < Board.cols;
	}
	private bool HasAdjacentOpenPlate(int row, int col) {
		GamePos[] adjacent = GetAdjacent(row, col);
		foreach (GamePos pos in adjacent) {
			if (IsValidMoveCell(pos.row, pos.col) && Cells.GetCellModel(pos.row, pos.col).plate) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// A cell qualifies if it is on the board and active, and either has a plate or touches an
	/// artefact with a negative colorType that lacks hasAllColorTypes.
	/// </summary>
	private bool IsPriorityBallPlace(int row, int col) {
		if (!IsValidPos(row, col)) {
			return false;
		}
		CellModel cell = Cells.GetCellModel(row, col);
		if (cell == null || !cell.IsActive()) {
			return false;
		}
		if (cell.plate) {
			return true;
		}
		GamePos[] adjacent = GetAdjacent(cell.row, cell.col);
		foreach (GamePos pos in adjacent) {
			if (!IsValidPos(pos.row, pos.col)) {
				continue;
			}
			BallModel ball = Balls.GetBallModel(pos.row, pos.col);
			if (ball != null && ball is ArtefactModel && ball.colorType < 0 && !ball.hasAllColorTypes) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Needs at least three balls in the group. The first candidate found is kept as a fallback,
	/// and the method returns at once on a candidate marked as priority. A mover is skipped if it
	/// cannot move or its cell is locking.
	/// </summary>
	private bool FindShapeMove(IList<BallModel> colorballs, ref CellModel cellSrc, ref CellModel cellDst) {
		if (colorballs.Count < 3) {
			return false;
		}
		bool hasmove = false;
		for (int colA = colorballs.Count - 1; colA > -1; colA--) {
			BallModel ball0 = colorballs[colA];
			// ball0: 主移动球
			if (!ball0.movable || Cells.GetCellModel(ball0.row, ball0.col).isLocking) {
				continue;
			}
			for (int colC = 0; colC < colorballs.Count; colC++) {
				if (colC == colA) {
					continue;
				}
				BallModel ball2 = colorballs[colC];
				// When ball2 is itself a priority ball, any trio built around it is treated as
				// priority.
				bool unconnected = IsPriorityBall(ball2);
				GamePos[] adjacent = GetAdjacent(ball2.row, ball2.col);
				BallModel shapeball = null;
				foreach (GamePos pos in adjacent) {
					if (!IsValidMoveCell(pos.row, pos.col)) {
						continue;
					}
					// pos: ball0 的移动目标位置, ball2 的相邻位置
					// shapeball: 目标位置 pos 与 ball2 的另一个相邻球
					// 如果未来能组成一个三角形
					if (!IsFormShape(colorballs, ball0, ball2, pos.col, pos.row, ref shapeball)) {
						continue;
					}
					// An empty path means ball0 cannot reach pos.
					if (Balls.GetGeneralPath(ball0.row, ball0.col, pos.row, pos.col).Count == 0) {
						continue; // 没有通路
					}
					// The candidate is priority if the anchor ball, the third ball or the
					// destination cell is a priority one.
					bool priorityNow = unconnected || IsPriorityBall(shapeball) || IsPriorityBallPlace(pos.row, pos.col);
					if (!hasmove || priorityNow) {
						cellSrc = Cells.GetCellModel(ball0.row, ball0.col);
						cellDst = Cells.GetCellModel(pos.row, pos.col);
						hasmove = true;
					}
					if (priorityNow) {
						return true;
					}
				}
			}
		}
		return hasmove;
	}
	/// <summary>
	/// Works like FindShapeMove, but only needs one partner ball1. Pairs that already touch are
	/// skipped, so that the suggested move creates a new adjacency.
	/// </summary>
	private bool FindPairMove(IList<BallModel> colorballs, ref CellModel cellSrc, ref CellModel cellDst) {
		if (colorballs.Count < 2) {
			return false;
		}
		bool hasmove = false;
		for (int colA = colorballs.Count - 1; colA > -1; colA--) {
			BallModel ball0 = colorballs[colA];
			if (!ball0.movable || Cells.GetCellModel(ball0.row, ball0.col).isLocking) {
				continue;
			}
			for (int colC = 0; colC < colorballs.Count; colC++) {
				if (colC == colA) {
					continue;
				}
				BallModel ball1 = colorballs[colC];
				if (IsAdjacent(ball0.col, ball0.row, ball1.col, ball1.row)) {
					continue;
				}
				bool connected = IsPriorityBall(ball1);
				GamePos[] adjacent = GetAdjacent(ball1.row, ball1.col);
				foreach (GamePos pos in adjacent) {
					if (!IsValidMoveCell(pos.row, pos.col)) {
						continue;
					}
					if (Balls.GetGeneralPath(ball0.row, ball0.col, pos.row, pos.col).Count == 0) {
						continue; // 没有通路
					}
					bool priorityNow = connected || IsPriorityBallPlace(pos.row, pos.col);
					if (!hasmove || priorityNow) {
						cellSrc = Cells.GetCellModel(ball0.row, ball0.col);
						cellDst = Cells.GetCellModel(pos.row, pos.col);
						hasmove = true;
					}
					if (priorityNow) {
						return true;
					}
				}
			}
		}
		return hasmove;
	}
	/// <summary>
	/// First tries every cached priority cell in scan order, ignoring colour, and then the free
	/// neighbours of the mover. The first reachable one is returned, and false is returned when no
	/// mover reaches any cell.
	/// </summary>
	private bool FindSingleMove(IList<BallModel> colorballs, ref CellModel cellSrc, ref CellModel cellDst) {
		bool hasmove = false;
		// Built on the first call and then reused for every colour within the same Evaluate.
		if (singleTargets == null) {
			singleTargets = new List<GamePos>();
			// The scan runs from the last row and column down to zero, which sets the order in
			// which cached targets are tried.
			for (int row = Board.rows - 1; row > -1; row--) {
				for (int col = Board.cols - 1; col > -1; col--) {
					if (IsValidMoveCell(row, col) == false)
						continue;

					if (IsPriorityBallPlace(row, col))
						singleTargets.Add(new GamePos(row, col));
				}
			}
	}
		for (int colA = colorballs.Count - 1; colA > -1; colA--) {
			BallModel ball0 = colorballs[colA];
			if (!ball0.movable || Cells.GetCellModel(ball0.row, ball0.col).isLocking) {
				continue;
			}
			// 优先目标位置
			foreach (GamePos posdst in singleTargets) {
				if (Balls.GetGeneralPath(ball0.row, ball0.col, posdst.row, posdst.col).Count == 0) {
					continue; // 没有通路
				}
				cellSrc = Cells.GetCellModel(ball0.row, ball0.col);
				cellDst = Cells.GetCellModel(posdst.row, posdst.col);
				return true;
			}
			// 任意目标位置
			GamePos[] adjacent = GetAdjacent(ball0.row, ball0.col);
			foreach (GamePos pos in adjacent) {
				if (!IsValidMoveCell(pos.row, pos.col)) {
					continue;
				}
				if (Balls.GetGeneralPath(ball0.row, ball0.col, pos.row, pos.col).Count == 0) {
					continue; // 没有通路
				}
				cellSrc = Cells.GetCellModel(ball0.row, ball0.col);
				cellDst = Cells.GetCellModel(pos.row, pos.col);
				return true;
			}
		}
		return hasmove;
	}
	/// <summary>
	/// Some of the positions may lie off the board; callers filter them with IsValidPos or
	/// IsValidMoveCell.
	/// </summary>
	private GamePos[] GetAdjacent(int row, int col) {
		GamePos[] positions = new GamePos[4];
		for (int adj = 0; adj < 4; adj++) {
			positions[adj] = new GamePos(row + OFFSET_ROW[adj], col + OFFSET_COL[adj]);
		}
		return positions;
	}
	/// <summary>
	/// A destination must be on the board, hold an active cell and have no ball.
	/// </summary>
	private bool IsValidMoveCell(int rowTo, int colTo) {
		if (!IsValidPos(rowTo, colTo)) {
			return false;
		}
		CellModel cellDst = Cells.GetCellModel(rowTo, colTo);
		if (cellDst == null || !cellDst.IsActive()) {
			return false;
		}
		BallModel ballDst = Balls.GetBallModel(rowTo, colTo);
		if (ballDst != null) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// Reports the first other ball in the group, scanning from the end, that touches ballDst or
	/// the near position, which makes the three balls a connected group. ballShape is reset to null
	/// when there is no match.
	/// </summary>
	private bool IsFormShape(IList<BallModel> colorballs, BallModel ballSrc, BallModel ballDst, int nearCol, int nearRow, ref BallModel ballShape) {
		for (int idx = colorballs.Count - 1; idx > -1; idx--) {
			ballShape = colorballs[idx];
			if (object.ReferenceEquals(ballShape, ballSrc) || object.ReferenceEquals(ballShape, ballDst)) {
				continue;
			}
			if (IsAdjacent(ballShape.col, ballShape.row, ballDst.col, ballDst.row)) {
				return true;
			}
			if (IsAdjacent(ballShape.col, ballShape.row, nearCol, nearRow)) {
				return true;
			}
		}
		ballShape = null;
		return false;
	}
	/// <summary>
	/// True only when exactly one axis differs by one. For (col 2,row 3) and (2,4), x=0 and y=1
	/// give true; a diagonal gives x*y=1 and false; the same cell gives x+y=0 and false.
	/// </summary>
	private bool IsAdjacent(int colA, int rowA, int colB, int rowB) {
		int x = Math.Abs(colB - colA);
		int y = Math.Abs(rowB - rowA);
		return x * y == 0 && (x + y == 1);
	}
}
