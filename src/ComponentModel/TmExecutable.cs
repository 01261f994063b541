using System;
using System.ComponentModel;
using System.Threading;
using Agilent.TMFramework.ComponentModel.Exceptions;
using Agilent.TMFramework.ComponentModel.Utility;

namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// The run engine every executable sits on: assembles it before its first run, runs it, keeps
	/// its outcome, publishes its result, and takes Stop, Abort, Pause and Resume from any thread.
	/// </summary>
	public class TmExecutable : TmComponent, ITmExecutable
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="TmExecutable"/> class with no specified container.
		/// </summary>
		public TmExecutable() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="TmExecutable"/> class and adds it to the container.
		/// </summary>
		public TmExecutable(IContainer container) : base (container) {}
		#endregion

		private volatile Outcome m_outcome = Outcome.None;
		private bool m_autoCleanup = false;
		// Kept by a flag, since a never-run executable may have been cleaned up.
		private bool m_assembled = false;
		private Thread m_runThread;
		private bool m_pauseOnRunThread;

		/// <summary> The outcome of the last run. </summary>
		public Outcome Outcome
		{
			get { return m_outcome; }
		}

		protected void SetOutcome(Outcome outcome)
		{
			m_outcome = outcome;
		}

		/// <summary> Raises the outcome by enum order; it is never lowered. </summary>
		private void RaiseOutcome(Outcome outcome)
		{
			if (outcome > m_outcome)
				m_outcome = outcome;
		}

		/// <summary> Sets the outcome back to None. </summary>
		public virtual void ClearOutcome()
		{
			SetOutcome(Outcome.None);
		}

		/// <summary> Whether each run ends with a Cleanup; false by default. </summary>
		public bool AutoCleanup
		{
			get { return m_autoCleanup; }
			set { m_autoCleanup = value; }
		}

		protected override void UserClear(bool toUnassembled)
		{
			SetOutcome(Outcome.None);
			base.UserClear(toUnassembled);
		}

		#region Run
		/// <summary>
		/// Runs it: assembles it on the first run, calls UserRun, then publishes the result and
		/// ends. Refused while a run is active. An exception is rethrown when HandleException says so.
		/// </summary>
		public virtual void Run()
		{
			if (RunActive)
				throw new InvalidOperationException("'" + ReportingName + "' is already running.");

			if (!m_assembled)
			{
				TransitionTo(TmExecutableState.Assembling);
				UserAssemble();
				m_assembled = true;
				TransitionTo(TmExecutableState.Assembled);
			}

			m_runThread = Thread.CurrentThread;
			TransitionTo(TmExecutableState.Running);
			SetOutcome(Outcome.Running);
			PauseService.Enter(this);
			try
			{
				UserRun();
				if (Outcome == Outcome.Running)
					SetOutcome(Outcome.Done);

				if (State == TmExecutableState.Aborting)
					RaiseOutcome(Outcome.Aborted);
				else if (State == TmExecutableState.Stopping)
					RaiseOutcome(Outcome.Stopped);
			}
			catch (Exception e)
			{
				if (e is AbortedException)
					RaiseOutcome(Outcome.Aborted);
				else if (e is StoppedException)
					RaiseOutcome(Outcome.Stopped);
				else
					RaiseOutcome(Outcome.Error);

				EndRun();
				if (HandleException(e))
					throw;
				return;
			}
			EndRun();
		}

		private void EndRun()
		{
			PauseService.Leave(this);
			TransitionTo(TmExecutableState.Completing);
			PublishResult();
			TransitionTo(TmExecutableState.Ended);
			if (AutoCleanup)
				Cleanup();
		}

		/// <summary> Subclasses do their work here. </summary>
		protected virtual void UserRun()
		{
		}

		/// <summary> Subclasses prepare themselves here, once, before the first run. </summary>
		protected virtual void UserAssemble()
		{
		}

		/// <summary> Subclasses publish the result of a run here. </summary>
		protected virtual void PublishResult()
		{
		}

		/// <summary> Whether the exception is rethrown; true by default. </summary>
		protected virtual bool HandleException(Exception e)
		{
			return true;
		}
		#endregion

		#region Stop, Abort, Pause and Resume
		/// <summary> True while Running, Pausing or Paused. </summary>
		private bool Commandable
		{
			get { return State >= TmExecutableState.Running && State <= TmExecutableState.Paused; }
		}

		/// <summary> Asks the run to stop; a thread waiting at a pause point goes on. </summary>
		public virtual void Stop()
		{
			if (!Commandable)
				return;
			TransitionTo(TmExecutableState.Stopping);
			PauseService.Wake();
		}

		/// <summary> Asks the run to abort; its next pause point throws <see cref="AbortedException"/>. </summary>
		public virtual void Abort()
		{
			if (!Commandable)
				return;
			TransitionTo(TmExecutableState.Aborting);
			PauseService.Wake();
		}

		/// <summary> Asks a running run to pause at its next pause point. </summary>
		public virtual void Pause()
		{
			if (State != TmExecutableState.Running)
				return;
			m_pauseOnRunThread = (Thread.CurrentThread == m_runThread);
			TransitionTo(TmExecutableState.Pausing);
		}

		/// <summary> Lets a pausing or paused run go on. </summary>
		public virtual void Resume()
		{
			if (State != TmExecutableState.Pausing && State != TmExecutableState.Paused)
				return;
			TransitionTo(TmExecutableState.Running);
			PauseService.Wake();
		}

		/// <summary> Completes a pending pause at a pause point. </summary>
		internal void CompletePause()
		{
			PauseCompleted(this, new PauseCompleteEventArgs(m_pauseOnRunThread
				? PausePointKind.BreakpointPausePoint : PausePointKind.PausePoint));
		}

		/// <summary> Called when a pause completes at a pause point; moves Pausing to Paused. </summary>
		protected virtual void PauseCompleted(object sender, PauseCompleteEventArgs e)
		{
			if (State == TmExecutableState.Pausing)
				TransitionTo(TmExecutableState.Paused);
		}

		/// <summary>
		/// Keeps the pause state in step with a child: a child that reaches Paused brings a pausing
		/// parent to Paused, and a child that goes from Paused back to Running resumes the parent.
		/// </summary>
		protected void TmExecutableChildEventListener(object sender, TmExecutableStateChangeEventArgs e)
		{
			if (e.State == TmExecutableState.Paused && State == TmExecutableState.Pausing)
			{
				TransitionTo(TmExecutableState.Paused);
			}
			else if (e.PreviousState == TmExecutableState.Paused && e.State == TmExecutableState.Running
				&& (State == TmExecutableState.Paused || State == TmExecutableState.Pausing))
			{
				TransitionTo(TmExecutableState.Running);
				PauseService.Wake();
			}
		}
		#endregion
	}
}
