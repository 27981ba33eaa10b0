/*
 * Queues actions from any thread and runs them on Unity's main thread. Init creates a single
 * hidden, persistent GameObject carrying this component and must run on the main thread before
 * instance is used. AddOnUpdate enqueues under a lock, and Update dequeues and invokes at most one
 * action per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class UnityThreadExecutor : MonoBehaviour
{
    private static GameObject s_unityThreadExecutor;
    private static UnityThreadExecutor s_instance;
    private Queue<Action> m_onUpdateActions = new Queue<Action>();

    public static void Init()
    {
        if (s_unityThreadExecutor == null)
        {
            s_unityThreadExecutor = new GameObject();
            s_unityThreadExecutor.name = "~UnityThreadExecutor";
            s_instance = s_unityThreadExecutor.AddComponent<UnityThreadExecutor>();
            s_unityThreadExecutor.isStatic = true;
            s_unityThreadExecutor.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(s_unityThreadExecutor);
        }
    }

    public static UnityThreadExecutor instance
    {
        get
        {
            return s_instance;
        }
    }

    void Update()
    {
        // One action per frame, so a backlog of N actions takes N frames; the action runs after
        // the lock is released, so it can itself call AddOnUpdate.
        if (m_onUpdateActions.Count > 0)
        {
            Action action = null;
            lock (m_onUpdateActions)
            {
                action = m_onUpdateActions.Dequeue();
            }
            if (action != null)
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception e)
                {
                    print("UnityThreadExecutor action() ERROR " + e);
                    // Logs and then rethrows so Unity reports it too; the failed action has
                    // already been dequeued and is not run again.
                    throw e;
                }
            }
        }
    }

    public void AddOnUpdate(Action action)
    {
        lock (m_onUpdateActions)
        {
            m_onUpdateActions.Enqueue(action);
        }
    }
}
