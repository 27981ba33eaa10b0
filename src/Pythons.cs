/*
 * Keeps a list of Python objects and fans board-level calls out to each one. Only pythons with a
 * positive Length are added, saved or counted, and ClearDeleted drops those that shrink to zero.
 * FromList rebuilds the list from saved dictionaries and can also register each head with a
 * tutorial counter.
 */
using System;
using System.Collections.Generic;

public class Pythons
{
	public Pythons()
	{
		m_pythons = new List<Python>();
	}
	
	/// <summary>
	/// Counts only pythons with a positive Length, so it can be lower than the list size.
	/// </summary>
	public int Count
	{
		get
		{
			int count = 0;
			foreach (Python p in m_pythons)
			{
				if (p.Length > 0)
					++count;
			}
			return count;
		}
	}
	
	/// <summary>
	/// Returns the new Python even when Create left it empty; it is stored only if Length &gt; 0.
	/// </summary>
	public Python Add(ArtefactType type, int length, IList<int> arrIdxFreeCell, BoardData boardData, BoardBalls boardBalls, bool noAutoCollect)
	{
		Python python = new Python(type);
		python.Create(length, arrIdxFreeCell, boardData, boardBalls, noAutoCollect);
		if (python.Length > 0)
			m_pythons.Add(python);
		return python;
	}

	public bool IsHead(ArtefactModel am)
	{
		foreach (Python p in m_pythons)
		{
			if (p.IsHead(am))
				return true;
		}
		return false;
	}

	public IList<ArtefactModel> GetHeads()
	{
		IList<ArtefactModel> heads = new List<ArtefactModel>();
		foreach (Python p in m_pythons)
		{
			ArtefactModel head = p.Head;
			if (head != null)
				heads.Add(head);
		}
		return heads;
	}

	/// <summary>
	/// Each python is stepped in list order with the same board and success flag.
	/// </summary>
	public bool StepUpdate(BoardData boardData, BoardBalls boardBalls, bool isPlayerSuccess)
	{
		bool isGrown = false;
		foreach (Python p in m_pythons)
		{
			p.StepUpdate(boardData, boardBalls, isPlayerSuccess);
		}

		return isGrown;
	}

	public bool AfterStepUpdate(BoardData boardData, BoardBalls boardBalls)
	{
        return false;
    }

	/// <summary>
	/// Each python removes its deleted parts first, and then ClearEmpty drops any that now have
	/// zero length.
	/// </summary>
	public void ClearDeleted(BoardData boardData, BoardBalls boardBalls)
	{
		foreach (Python p in m_pythons)
		{
			p.RemoveAllDeleted(boardData, boardBalls);
		}
		ClearEmpty();
	}

	public void Clear()
	{
		foreach (Python p in m_pythons)
		{
			p.Clear();
		}
		m_pythons.Clear();
	}

	public IDictionary<string,object>[] ToArray()
	{
		List<IDictionary<string, object>> pythons = new List<IDictionary<string, object>>();
		foreach (Python p in m_pythons)
		{
			if (p.Length > 0)
				pythons.Add(p.ToDict());
		}
		return pythons.ToArray();
	}
	
	/// <summary>
	/// Replaces the current list. Each entry is parsed in its own try block, so a bad entry is
	/// logged and skipped while the others still load.
	/// </summary>
	public void FromList(BoardBalls boardBalls, IList<object> lst, TutorialStepBallCounter tutorStepCounter)
	{
		m_pythons.Clear();
		foreach (IDictionary<string, object> obj in lst)
		{
			try
			{
				Python python = new Python();
				python.FromDict(boardBalls, obj);
				
				if (python.Length > 0)
				{
					m_pythons.Add(python);
					if (tutorStepCounter != null)
						tutorStepCounter.Add(python.Head);
				}
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
			}
		}
	}

	void ClearEmpty()
	{
		// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		for (int i = m_pythons.Count - 1; i >= 0; --i)
		{
			if (m_pythons[i].Length == 0)
				m_pythons.RemoveAt(i);
		}
	}

	IList<Python> m_pythons;
}
