// Stand-in for the Unity engine (UnityEngine), not the engine itself: coroutines, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>A running routine; yielding it waits until it has finished.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal bool m_done;
		internal Coroutine m_waitingParent;
		internal object m_wait;
		internal float m_resumeAt;
		internal int m_stepFrame;
	}

	/// <summary>
	/// Yields: null (or anything else) = next frame; WaitForSeconds = when that much game time has passed;
	/// WaitForEndOfFrame = after OnGUI; a Coroutine or an IEnumerator = when that routine ends; AsyncOperation = when done.
	/// Routines stop when their script is destroyed or its object deactivated.
	/// </summary>
	internal static class Coroutines
	{
		private static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal static void Clear() { s_running.Clear(); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
			s_running.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			foreach (Coroutine c in s_running)
			{
				if (ReferenceEquals(c.m_owner, owner) && (routine == null || c.m_routine == routine) && (methodName == null || c.m_methodName == methodName))
				{
					c.m_done = true;
				}
			}
		}

		/// <summary>Resumes the routines due in this phase (endOfFrame: those waiting for the frame's end).</summary>
		internal static void Run(bool endOfFrame)
		{
			foreach (Coroutine c in s_running.ToArray())
			{
				if (c.m_done || !Alive(c)) { c.m_done = true; continue; }
				if (endOfFrame != (c.m_wait is WaitForEndOfFrame)) continue;
				if (!endOfFrame && c.m_stepFrame == Time.frameCount) continue;
				if (IsDue(c)) Step(c);
			}
			s_running.RemoveAll(c => c.m_done);
		}

		private static bool Alive(Coroutine c)
		{
			return !c.m_owner.m_destroyed && c.m_owner.m_gameObject.activeInHierarchy;
		}

		private static bool IsDue(Coroutine c)
		{
			object w = c.m_wait;
			if (w is WaitForSeconds) return Time.time + 1e-4f >= c.m_resumeAt;
			if (w is Coroutine) return ((Coroutine)w).m_done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		private static void Step(Coroutine c)
		{
			while (!c.m_done)
			{
				c.m_stepFrame = Time.frameCount;
				bool more;
				try
				{
					more = c.m_routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (!more || c.m_done)
				{
					Finish(c);
					return;
				}
				object w = c.m_routine.Current;
				if (w is IEnumerator) w = Start(c.m_owner, (IEnumerator)w, null);
				c.m_wait = w;
				if (w is WaitForSeconds) c.m_resumeAt = Time.time + ((WaitForSeconds)w).m_seconds;
				Coroutine child = w as Coroutine;
				if (child == null) return;
				if (!child.m_done)
				{
					child.m_waitingParent = c;
					return;
				}
			}
		}

		private static void Finish(Coroutine c)
		{
			c.m_done = true;
			Coroutine parent = c.m_waitingParent;
			if (parent != null && !parent.m_done && parent.m_wait == c && Alive(parent)) Step(parent);
		}
	}

	/// <summary>Invoke and InvokeRepeating: the method is called by name after a delay in game time.</summary>
	internal static class Invokes
	{
		private class Entry
		{
			public MonoBehaviour owner;
			public string name;
			public float time;
			public float rate;
			public bool cancelled;
		}

		private static readonly List<Entry> s_entries = new List<Entry>();

		internal static void Clear() { s_entries.Clear(); }

		internal static void Add(MonoBehaviour owner, string name, float delay, float rate)
		{
			if (!Engine.HasMethod(owner, name))
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			s_entries.Add(new Entry { owner = owner, name = name, time = Time.time + delay, rate = rate });
		}

		internal static void Cancel(MonoBehaviour owner, string name)
		{
			foreach (Entry e in s_entries)
			{
				if (ReferenceEquals(e.owner, owner) && (name == null || e.name == name)) e.cancelled = true;
			}
			s_entries.RemoveAll(e => e.cancelled);
		}

		internal static void Run()
		{
			foreach (Entry e in s_entries.ToArray())
			{
				if (e.cancelled || Time.time + 1e-4f < e.time) continue;
				if (e.owner.m_destroyed) { e.cancelled = true; continue; }
				if (e.rate > 0f) e.time += e.rate;
				else e.cancelled = true;
				Engine.Call(e.owner, e.name, null, false);
			}
			s_entries.RemoveAll(e => e.cancelled);
		}
	}
}
