/*
 * Holds every chain on the editor board and routes edits on a single ball to the chain that owns
 * it. Add tries to extend an existing chain before starting a new one. Delete and DeleteMarked
 * drop chains that end up empty. ToArray and FromList save and restore all chains through each
 * chain's dictionary form.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EditorPythons
{
    private EditorBoardBalls m_boardBalls;
    /// <summary>
    /// Chains in insertion order; lookups stop at the first one that accepts or contains a ball.
    /// </summary>
    private IList<EditorPython> m_pythons;

    public EditorPythons(EditorBoardBalls boardBalls)
    {
        m_boardBalls = boardBalls;
        m_pythons = new List<EditorPython>();
    }

    public void Clear()
    {
        foreach (var p in m_pythons)
        {
            p.Clear();
        }
        m_pythons.Clear();
    }

    /// <summary>
    /// A ball already in some chain is ignored. Otherwise the first chain whose Add accepts it gets
    /// it, and failing that a new chain of the ball's own type is started with it.
    /// </summary>
    public void Add(EditorBallModel bm)
    {
        //line : exclude existence
        if (this.Contains(bm))
        {
            return;
        }
        //line : try to add it
        bool isAdded = false;
        foreach (var p in m_pythons)
        {
            if (p.Add(bm))
            {
                isAdded = true;
                break;
            }
        }
        //line : try to add a new python
        if (!isAdded)
        {
            var newP = new EditorPython(bm.type);
            newP.Add(bm);
            m_pythons.Add(newP);
        }
    }

    public bool Contains(EditorBallModel bm)
    {
        foreach (var p in m_pythons)
        {
            if (p.Contains(bm))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only the first chain that returns a non-empty cut is used, and the removed balls are also
    /// deleted from the given board.
    /// </summary>
    public void Delete(EditorBallModel bm, EditorBoardBalls boardBalls)
    {
        foreach (var p in m_pythons)
        {
            var lst = p.DeleteTail(bm);
            if (lst != null && lst.Count > 0)
            {
                boardBalls.DeleteModels(lst);
                break;
            }
        }

        //line : clear empty pythons
        ClearEmpty();
    }

    public void Rotate(EditorBallModel bm)
    {
        foreach (var p in m_pythons)
        {
            if (p.Rotate(bm))
            {
                break;
            }
        }
    }

    public void DeleteMarked()
    {
        foreach (var p in m_pythons)
        {
            p.DeleteMarked();
        }
        ClearEmpty();
    }

    public bool IsHead(EditorBallModel bm)
    {
        foreach (var p in m_pythons)
        {
            if (p.IsHead(bm))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Moves the whole chain that contains bm, not just bm, against the board given at
    /// construction.
    /// </summary>
    public void MoveAuto(EditorBallModel bm)
    {
        foreach (var p in m_pythons)
        {
            //line : contains -> move this python -> stop
            if (p.Contains(bm))
            {
                p.Move(m_boardBalls);
                break;
            }
        }
    }

    public IList<EditorBallModel> GetHeads()
    {
        IList<EditorBallModel> lst = new List<EditorBallModel>();
        foreach (var p in m_pythons)
        {
            var head = p.Head;
            if (head != null)
            {
                lst.Add(head);
            }
        }
        return lst;
    }

    private void ClearEmpty()
    {
        for (int i = m_pythons.Count - 1; i >= 0; i--)
        {
            if (m_pythons[i].Length == 0)
            {
                m_pythons.RemoveAt(i);
            }
        }
    }

    public IDictionary<string, object>[] ToArray()
    {
        var lstPys = new List<IDictionary<string, object>>();
        foreach (var p in m_pythons)
        {
            if (p.Length > 0) // insurance
            {
                lstPys.Add(p.ToDict());
            }
        }

        // Null instead of an empty array when there is nothing to save.
        return (lstPys.Count > 0 ? lstPys.ToArray() : null);
    }

    /// <summary>
    /// Each entry becomes a new chain, and chains that FromDict emptied are dropped. Exceptions
    /// thrown while building an entry are logged and that entry skipped.
    /// </summary>
    public void FromList(EditorBoardBalls boardBalls, IList<object> lst)
    {
        foreach (IDictionary<string, object> dict in lst)
        {
            //line : there is a chance that dict in unproper format -> process only proper ones
            try
            {
                EditorPython python = new EditorPython();
                python.FromDict(boardBalls, dict);
                if (python.Length > 0)
                {
                    m_pythons.Add(python);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
