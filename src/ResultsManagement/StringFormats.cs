namespace Agilent.TMFramework.ResultsManagement
{
	/// <summary>
	/// How a value is shown in the log.
	/// </summary>
	public enum StringFormats
	{
		/// <summary> Shown with the record. </summary>
		Foreground
	}
}
