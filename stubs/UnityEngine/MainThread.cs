// Stand-in for the Unity engine (UnityEngine), not the engine itself: the main thread's own task queue.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// The player loop's scheduler (not an engine type). The engine runs each frame and each pause as a task of it, so a
	/// continuation the game attaches there (ContinueWith on a Parse answer) is queued here instead of on the thread pool
	/// and runs on the main thread as soon as that frame is over: an answer reaches the game at the same frame however
	/// busy the machine is.
	/// </summary>
	internal sealed class MainThread : TaskScheduler
	{
		private static readonly MainThread s_instance = new MainThread();
		private readonly Queue<Task> m_queue = new Queue<Task>();

		/// <summary>Runs action, then the continuations it queued and those these queue in turn; rethrows what action threw.</summary>
		public static void Run(Action action)
		{
			Task task = new Task(action);
			task.RunSynchronously(s_instance);
			Task next;
			while ((next = s_instance.Next()) != null)
			{
				s_instance.TryExecuteTask(next);
			}
			task.GetAwaiter().GetResult();
		}

		private Task Next()
		{
			lock (m_queue) return m_queue.Count > 0 ? m_queue.Dequeue() : null;
		}

		protected override void QueueTask(Task task)
		{
			lock (m_queue) m_queue.Enqueue(task);
		}

		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
		{
			return TryExecuteTask(task);
		}

		protected override IEnumerable<Task> GetScheduledTasks()
		{
			lock (m_queue) return m_queue.ToArray();
		}
	}
}
