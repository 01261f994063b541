namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// The outcome of an executable. The order matters: a flow control raises its outcome by enum
	/// order, so Running lies below Fail, Fail below Stopped and Stopped below Aborted.
	/// </summary>
	public enum Outcome
	{
		/// <summary> Not run since the outcome was cleared. </summary>
		None,
		/// <summary> A run has started and no step has set an outcome yet. </summary>
		NoStepSinceClear,
		/// <summary> The run ended without anything setting an outcome. </summary>
		NoOutcomeActionExecuted,
		/// <summary> Reset at the start of a published run. </summary>
		DidNotRun,
		/// <summary> The run is under way. </summary>
		Running,
		/// <summary> The run ended without a judgment. </summary>
		Done,
		/// <summary> Passed. </summary>
		Pass,
		/// <summary> Passed under conditions. </summary>
		ConditionallyPassed,
		/// <summary> Neither passed nor failed. </summary>
		Inconclusive,
		/// <summary> Failed under conditions. </summary>
		ConditionallyFailed,
		/// <summary> Failed. </summary>
		Fail,
		/// <summary> Stopped before the end. </summary>
		Stopped,
		/// <summary> Aborted. </summary>
		Aborted,
		/// <summary> Ended by an error. </summary>
		Error
	}
}
