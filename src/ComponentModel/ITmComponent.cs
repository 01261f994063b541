namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// A framework component: named, located and with a state.
	/// </summary>
	public interface ITmComponent
	{
		/// <summary> The name its results are published under. </summary>
		string ReportingName { get; set; }

		/// <summary> Where it stands in the tree. </summary>
		string Locator { get; set; }

		/// <summary> Its current state. </summary>
		TmExecutableState State { get; }

		/// <summary> Makes it ready to run again. </summary>
		void Clear();

		/// <summary> Releases what its runs prepared. </summary>
		void Cleanup();
	}
}
