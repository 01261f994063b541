namespace Agilent.TMFramework.Sequencing
{
	/// <summary>
	/// Bulk selection across all item lists. FlowControl runs an item only when it is both selected
	/// and enabled.
	/// </summary>
	public interface ISequenceControl
	{
		void SelectAll();
		void UnselectAll();
	}
}
