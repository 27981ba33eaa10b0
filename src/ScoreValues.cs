/*
 * Holds one stage's counters: moves and attempts, per-slot and common score against targets,
 * monsters, plates and figures. Most "last" or derived values are computed on read as total minus
 * done. Clone gives an independent copy: the array setters copy element by element, so the copy
 * never shares score or target arrays with the source.
 */
using UnityEngine;

public class ScoreValues
{
	public ScoreValues()
	{
	}
	public ScoreValues Clone()
	{
		return new ScoreValues() {
			m_playerTotalMoves = m_playerTotalMoves,
			m_playerAttempts = m_playerAttempts,

			playerScore = m_playerScore,
			m_playerCommonScore = m_playerCommonScore,

			playerTargets = m_playerTargets,
			m_playerCommonTarget = m_playerCommonTarget,

			m_totalMonsters = m_totalMonsters,
			m_totalMonstersToCatch = m_totalMonstersToCatch,
			
			m_totalPlates = m_totalPlates,
			m_pickedPlates = m_pickedPlates,

			m_totalFigures = m_totalFigures,
			m_pickedFigures = m_pickedFigures
		};
	}

	public int playerTotalMoves
	{
		get { return m_playerTotalMoves; }
		set { m_playerTotalMoves = value; }
	}
	public int playerAttempts
	{
		get { return m_playerAttempts; }
		set { m_playerAttempts = value; }
	}
	/// <summary>
	/// This is total moves minus attempts.
	/// </summary>
	public int playerShield
	{
		get { return m_playerTotalMoves - m_playerAttempts; }
	}

	/// <summary>
	/// Adds a move change, which can be negative, then clamps the total to at least 0 and attempts
	/// to at most the total. For example, a total of 5, attempts of 4 and moves of -3 give 2 and 2.
	/// </summary>
	public void IncreaseMoves(int moves)
	{
		m_playerTotalMoves += moves;
		if (m_playerTotalMoves < 0)
			m_playerTotalMoves = 0;

		if (m_playerAttempts > m_playerTotalMoves)
			m_playerAttempts = m_playerTotalMoves;

	}

	public int [] playerScore
	{
		get { return m_playerScore; }
		// A null value is stored as null. Any other array is copied, so later changes to the
		// caller's array do not affect this object.
		set
		{
			if (value == null)
				m_playerScore = value;
			else
			{
				m_playerScore = new int[value.Length];
				for (int i = 0; i < m_playerScore.Length; ++ i)
					m_playerScore[i] = value[i];
			}
		}
	}

	public int playerCommonScore
	{
		get { return m_playerCommonScore; }
		set { m_playerCommonScore = value; }
	}

	public int [] playerTargets
	{
		get { return m_playerTargets; }
		set
		{
			if (value == null)
				m_playerTargets = value;
			else
			{
				m_playerTargets = new int[value.Length];
				for (int i = 0; i < m_playerTargets.Length; ++ i)
					m_playerTargets[i] = value[i];
			}
		}
	}

	public int playerCommonTarget
	{
		get { return m_playerCommonTarget; }
		set { m_playerCommonTarget = value; }
	}

	public int lastCommonTarget
	{
		get { return m_playerCommonTarget - m_playerCommonScore; }
	}

	public int GetLastTarget(int i)
	{
		return m_playerTargets[i] - m_playerScore[i];
	}

	/// <summary>
	/// Allocates eight zeroed slots when asked or when no array exists yet. Otherwise it keeps the
	/// current scores.
	/// </summary>
	public void InitPlayerScore(bool zeroes)
	{
		if (zeroes || m_playerScore == null)
		{
			m_playerScore = new int[8];
		}
	}

	/// <summary>
	/// Needs m_playerScore to be set, because iterating a null array throws.
	/// </summary>
	public int GetTotalPlayerScore()
	{
		int score = m_playerCommonScore;
		foreach (int i in m_playerScore)
			score += i;
		return score;
	}

	/// <summary>
	/// Fails at once if the common target still has points left. Otherwise every score slot must
	/// reach its target, so m_playerTargets must be at least as long as m_playerScore.
	/// </summary>
	public bool IsTargetsReached()
	{
		bool stageSuccess = true;
		if (lastCommonTarget > 0)
		{
			stageSuccess = false;
		}
		else
		{
			for (int i = 0; i < m_playerScore.Length; ++ i)
			{
				if (m_playerScore[i] < m_playerTargets[i])
				{
					stageSuccess = false;
					break;
				}
			}
		}
		return stageSuccess;
	}

	/// <summary>
	/// Counts the common target and each slot target only when it is above 0.
	/// </summary>
	public int GetPlayerTargetsCount()
	{
		int cnt = m_playerCommonTarget > 0 ? 1 : 0;
		for (int i = 0; i < m_playerTargets.Length; ++ i)
		{
			if (m_playerTargets[i] > 0)
				++cnt;
		}
		return cnt;
	}
	
	public int totalMonsters
	{
		get { return m_totalMonsters; }
		set { m_totalMonsters = value; }
	}

	public int totalMonstersToCatch
	{
		get { return m_totalMonstersToCatch; }
		set { m_totalMonstersToCatch = value; }
	}

	public int caughtMonsters
	{
		get { return m_totalMonsters - m_totalMonstersToCatch; }
	}

	public int totalPlates
	{
		get { return m_totalPlates; }
		set { m_totalPlates = value; }
	}

	public int pickedPlates
	{
		get { return m_pickedPlates; }
		set { m_pickedPlates = value; }
	}

	public int lastPlates
	{
		get { return m_totalPlates - m_pickedPlates; }
	}

	public int totalFigures
	{
		get { return m_totalFigures; }
		set { m_totalFigures = value; }
	}

	public int pickedFigures
	{
		get { return m_pickedFigures; }
		set { m_pickedFigures = value; }
	}

	public int lastFigures
	{
		get { return m_totalFigures - m_pickedFigures; }
	}

	int m_playerTotalMoves;
	int m_playerAttempts;
	int [] m_playerScore;
	int m_playerCommonScore;
	int [] m_playerTargets;
	int m_playerCommonTarget;
	int m_totalMonsters;
	int m_totalMonstersToCatch;
	int m_totalPlates;
	int m_pickedPlates;
	int m_totalFigures;
	int m_pickedFigures;
	
}
