using System.Threading;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Utility;

namespace Agilent.TMFramework.Sequencing
{
	/// <summary>
	/// The top level of a sequence. Made around the root flow control, it is the Root of that flow
	/// control and of the flow controls met below it during a run, and counts the failing items of
	/// the whole tree.
	/// </summary>
	public class Sequence
	{
		private int m_failingItems = 0;

		/// <summary> Initializes a new instance around the root flow control. </summary>
		public Sequence(FlowControl rootFlowControl)
		{
			rootFlowControl.Root = this;
			rootFlowControl.StateChanged += new TmExecutableStateChangeEventHandler(RootStateChanged);
			rootFlowControl.ChildStateChanged += new TmExecutableChildStateChangeEventHandler(ChildStateChanged);
		}

		/// <summary>
		/// The items in the tree, whose run object is not a flow control, that ended the current run
		/// with Outcome.Fail.
		/// </summary>
		public int FailingItems
		{
			get { return m_failingItems; }
		}

		private void RootStateChanged(object sender, TmExecutableStateChangeEventArgs e)
		{
			// A resume enters Running too; only the start of a run counts again from 0.
			if (e.State == TmExecutableState.Running
				&& e.PreviousState != TmExecutableState.Pausing && e.PreviousState != TmExecutableState.Paused)
				m_failingItems = 0;
		}

		private void ChildStateChanged(object sender, TmExecutableChildStateChangeEventArgs e)
		{
			FlowControl flowControl = e.Child as FlowControl;
			if (flowControl != null)
				flowControl.Root = this;
			else if (e.Child != null && e.State == TmExecutableState.Ended && e.Child.Outcome == Outcome.Fail)
				Interlocked.Increment(ref m_failingItems);
		}
	}
}
