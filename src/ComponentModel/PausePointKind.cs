namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// The kind of pause that completed at a pause point.
	/// </summary>
	public enum PausePointKind
	{
		/// <summary> A pause asked for from another thread. </summary>
		PausePoint,
		/// <summary> A pause asked for on the run's own thread, at a breakpoint or a step. </summary>
		BreakpointPausePoint
	}
}
