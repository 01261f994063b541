using Agilent.TMFramework.ComponentModel;

namespace Agilent.TMFramework.ComponentModel.Utility
{
	/// <summary>
	/// A state change of a child executable, with the child that changed.
	/// </summary>
	public class TmExecutableChildStateChangeEventArgs : TmExecutableStateChangeEventArgs
	{
		private TmExecutable m_child;

		/// <summary> Initializes a new instance for a change of child from previousState to state. </summary>
		public TmExecutableChildStateChangeEventArgs(TmExecutable child, TmExecutableState previousState, TmExecutableState state)
			: base(previousState, state)
		{
			m_child = child;
		}

		/// <summary> The child that changed, or null when an item without an executable changed. </summary>
		public TmExecutable Child
		{
			get { return m_child; }
		}
	}
}
