namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// A framework component that runs, and can be stopped, aborted, paused and resumed.
	/// </summary>
	public interface ITmExecutable : ITmComponent
	{
		/// <summary> The outcome of its last run. </summary>
		Outcome Outcome { get; }

		/// <summary> Runs it. </summary>
		void Run();

		/// <summary> Stops the run. </summary>
		void Stop();

		/// <summary> Aborts the run. </summary>
		void Abort();

		/// <summary> Pauses the run at its next pause point. </summary>
		void Pause();

		/// <summary> Resumes a paused run. </summary>
		void Resume();

		/// <summary> Sets the outcome back to None. </summary>
		void ClearOutcome();
	}
}
