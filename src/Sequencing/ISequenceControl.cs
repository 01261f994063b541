using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Utility;

namespace Agilent.TMFramework.Sequencing {
	#region ISequenceControl

	/// <summary>
	/// Interface for TmExecutable controls that manage a list of SequenceItems that implement the ITmExecutable interface. 
	/// SequenceControls use a unidirectional circular-linked-list for the management of executables. An example is for iterations, 
	/// there is no reason to increment through an iteration list; so a unidirectional circular-linked-list works well for this situation.
	/// </summary>
	public interface ISequenceControl : ITmExecutable {

		/// <summary>
		/// A Framework managed copy of the connected SequenceItemCollections (from DesignConfig) & SequenceManagers.
		/// </summary><remarks>
		/// When instantiated during the Framework's Execution phase, the instantiating exe (TapeExec/ResultsGenerator) will prepare the rantime 
		/// executables to be run, even if there is a filter. When the TMF's ITmExecutable is subsequently assembled in SequenceControl.UserAssemble, 
		/// the list items are registered with the TMF and the Design Config sequences are replaced with this ReadOnlyProgramSequences version.
		/// </remarks>
		System.Collections.SortedList Sequences { get; }
		
		/// <summary>
		/// Returns the name of current running sequence or an empty if none is running.
		/// </summary>
		string CurrentSequenceName { get; }

		/// <summary>
		/// Returns the current item that is running within the current sequence or null if none is running.
		/// </summary>
		SequenceItem CurrentSequenceItem { get; }

		/// <summary> Selects all items within the sequence identified by the sequenceId. </summary>
		void SelectAll(string sequenceName);

		/// <summary> Selects all items in SequenceControl. </summary>
		void SelectAll();

		/// <summary> Unselects all items within the sequence identified by the sequenceId. </summary>
		void UnselectAll(string sequenceName);

		/// <summary> Unselects all items in SequenceControl. </summary>
		void UnselectAll();

		/// <summary> Identifies step kind being requested: No step, step into, step over, or step out of; </summary>
		StepKind StepRequested { get; set; }

        /// <summary>
        /// Raised when the state of a child executable changes. The handler signature comes from
        /// TmExecutableChildStateChangeEventHandler.
        /// </summary>
        event TmExecutableChildStateChangeEventHandler ChildStateChanged;
	}

	#endregion
}
