namespace Agilent.TMFramework.ResultsManagement
{
	/// <summary>
	/// The judgment of a sequence.
	/// </summary>
	public enum ResultsJudgment
	{
		/// <summary> No judgment. </summary>
		None,
		/// <summary> Passed. </summary>
		Passed,
		/// <summary> Failed. </summary>
		Failed
	}
}
