namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// The state of a component or executable. The order matters: the states of an active run lie
	/// from Running to Completing, with Pausing and Paused between Running and Stopping.
	/// </summary>
	public enum TmExecutableState
	{
		/// <summary> Made, never assembled. </summary>
		Created,
		/// <summary> Assembling before its first run. </summary>
		Assembling,
		/// <summary> Assembled. </summary>
		Assembled,
		/// <summary> Cleaned up. </summary>
		Uninitialized,
		/// <summary> Clearing. </summary>
		Clearing,
		/// <summary> Cleared and ready to run. </summary>
		Idle,
		/// <summary> Running. </summary>
		Running,
		/// <summary> A pause was asked for and waits for the next pause point. </summary>
		Pausing,
		/// <summary> Held at a pause point. </summary>
		Paused,
		/// <summary> A stop was asked for. </summary>
		Stopping,
		/// <summary> An abort was asked for. </summary>
		Aborting,
		/// <summary> The run is publishing its result. </summary>
		Completing,
		/// <summary> The run completed. </summary>
		Completed,
		/// <summary> The run ended. </summary>
		Ended,
		/// <summary> Failed. </summary>
		Error
	}
}
