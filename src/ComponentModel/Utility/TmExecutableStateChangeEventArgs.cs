using System;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.TMFramework.ComponentModel.Utility
{
	/// <summary>
	/// Tells the state an executable left and the state it entered.
	/// </summary>
	public class TmExecutableStateChangeEventArgs : EventArgs
	{
		private TmExecutableState m_previousState;
		private TmExecutableState m_state;

		/// <summary> Initializes a new instance for a change from previousState to state. </summary>
		public TmExecutableStateChangeEventArgs(TmExecutableState previousState, TmExecutableState state)
		{
			m_previousState = previousState;
			m_state = state;
		}

		/// <summary> The state that was left. </summary>
		public TmExecutableState PreviousState
		{
			get { return m_previousState; }
		}

		/// <summary> The state that was entered. </summary>
		public TmExecutableState State
		{
			get { return m_state; }
		}
	}
}
