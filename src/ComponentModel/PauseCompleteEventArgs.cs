using System;

namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// Tells which kind of pause completed.
	/// </summary>
	public class PauseCompleteEventArgs : EventArgs
	{
		private PausePointKind m_completedRequest;

		/// <summary> Initializes a new instance for the given kind of pause. </summary>
		public PauseCompleteEventArgs(PausePointKind completedRequest)
		{
			m_completedRequest = completedRequest;
		}

		/// <summary> The kind of pause that completed. </summary>
		public PausePointKind CompletedRequest
		{
			get { return m_completedRequest; }
		}
	}
}
