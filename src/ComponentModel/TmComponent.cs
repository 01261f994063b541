using System;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel.Utility;

namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// Base class of the framework components: a reporting name, a locator, and a state whose
	/// changes are raised through <see cref="StateChanged"/>.
	/// </summary>
	public class TmComponent : Component, ITmComponent
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="TmComponent"/> class with no specified container.
		/// </summary>
		public TmComponent()
		{
			// A locator equal to the short type name counts as unset, so a SequenceItem fills it in.
			m_locator = GetType().Name;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TmComponent"/> class and adds it to the container.
		/// </summary>
		public TmComponent(IContainer container) : this()
		{
			container.Add(this);
		}
		#endregion

		private string m_reportingName = String.Empty;
		private string m_locator;
		private volatile TmExecutableState m_state = TmExecutableState.Created;

		/// <summary> The name its results are published under; empty by default. </summary>
		public string ReportingName
		{
			get { return m_reportingName; }
			set { m_reportingName = value; }
		}

		/// <summary> Where it stands in the tree; the short type name by default. </summary>
		public string Locator
		{
			get { return m_locator; }
			set { m_locator = value; }
		}

		/// <summary> Its current state. </summary>
		public TmExecutableState State
		{
			get { return m_state; }
		}

		/// <summary> Raised on every state change. </summary>
		public event TmExecutableStateChangeEventHandler StateChanged;

		/// <summary>
		/// Sets any state and raises <see cref="StateChanged"/>.
		/// </summary>
		protected void TransitionTo(TmExecutableState state)
		{
			TmExecutableState previous = m_state;
			m_state = state;

			TmExecutableStateChangeEventHandler handler = StateChanged;
			if (handler != null)
				handler(this, new TmExecutableStateChangeEventArgs(previous, state));
		}

		/// <summary> True from Running to Completing, while a run is active. </summary>
		internal bool RunActive
		{
			get { return m_state >= TmExecutableState.Running && m_state <= TmExecutableState.Completing; }
		}

		/// <summary>
		/// Makes it ready to run again. Refused while a run is active.
		/// </summary>
		public void Clear()
		{
			if (RunActive)
				throw new InvalidOperationException("Cannot clear '" + ReportingName + "' while it runs.");

			TransitionTo(TmExecutableState.Clearing);
			UserClear(false);
			TransitionTo(TmExecutableState.Idle);
		}

		/// <summary> Subclasses clear their own state here and call the base. </summary>
		protected virtual void UserClear(bool toUnassembled)
		{
		}

		/// <summary>
		/// Releases what its runs prepared, from any state, and leaves it Uninitialized.
		/// </summary>
		public void Cleanup()
		{
			UserCleanup();
			TransitionTo(TmExecutableState.Uninitialized);
		}

		/// <summary> Subclasses release their own resources here. </summary>
		protected virtual void UserCleanup()
		{
		}
	}
}
