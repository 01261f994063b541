namespace Agilent.TMFramework.ResultsManagement
{
	/// <summary>
	/// How the run of a sequence ended.
	/// </summary>
	public enum ResultsExecutionStatus
	{
		/// <summary> It ran to its end. </summary>
		Normal,
		/// <summary> It was stopped. </summary>
		Stopped,
		/// <summary> It was aborted. </summary>
		Aborted
	}
}
