using System.Collections.Generic;
using System.Threading;
using Agilent.TMFramework.ComponentModel.Exceptions;

namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// The pause point of the thread that runs an executable. A check acts on the given executable
	/// and on every executable whose Run encloses it on the same thread.
	/// </summary>
	public static class PauseService
	{
		private static readonly object s_lock = new object();

		[System.ThreadStatic]
		private static List<TmExecutable> s_running;

		internal static void Enter(TmExecutable executable)
		{
			if (s_running == null)
				s_running = new List<TmExecutable>();
			s_running.Add(executable);
		}

		internal static void Leave(TmExecutable executable)
		{
			s_running.Remove(executable);
		}

		/// <summary> Wakes the threads waiting at a pause point, so they look at the states again. </summary>
		internal static void Wake()
		{
			lock (s_lock)
				Monitor.PulseAll(s_lock);
		}

		/// <summary>
		/// Throws <see cref="AbortedException"/> when one of the executables is aborting. Otherwise
		/// completes each pending pause and waits until none of them is pausing or paused.
		/// </summary>
		public static void Check(TmExecutable executable)
		{
			List<TmExecutable> executables = (s_running == null)
				? new List<TmExecutable>() : new List<TmExecutable>(s_running);
			if (!executables.Contains(executable))
				executables.Add(executable);

			while (true)
			{
				if (executables.Exists(e => e.State == TmExecutableState.Aborting))
					throw new AbortedException();

				foreach (TmExecutable e in executables)
				{
					if (e.State == TmExecutableState.Pausing)
						e.CompletePause();
				}

				lock (s_lock)
				{
					// A pause asked for meanwhile is completed before waiting.
					if (executables.Exists(e => e.State == TmExecutableState.Pausing))
						continue;
					if (!executables.Exists(e => e.State == TmExecutableState.Paused))
						return;
					Monitor.Wait(s_lock);
				}
			}
		}
	}
}
