namespace Agilent.TMFramework.Configuration
{
	/// <summary>
	/// How much a run publishes to the results log.
	/// </summary>
	public enum ResultsLevel
	{
		/// <summary> Nothing is published. </summary>
		None,
		/// <summary> Every start and end record is published; the default. </summary>
		All
	}
}
