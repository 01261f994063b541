/*
 * Wraps a run object so a sequence can assemble, run, clear and dispose it while tracking its own
 * state and outcome. Run assembles once through UserAssemble, copies naming onto the run object,
 * then calls UserRun under a lock; subclasses change behaviour by overriding the User* hooks.
 * State and Outcome read through to the run object when it is a TmExecutable or ITmExecutable, and
 * fall back to the item's own fields otherwise. State changes of the run object, and of its
 * children when it is an ISequenceControl, are relayed through ChildStateChanged; SetRunObject
 * keeps those subscriptions matched to the current run object.
 */
using System;

using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Configuration;
using Agilent.TMFramework.ComponentModel.Utility;

namespace Agilent.TMFramework.Sequencing
{
	public class SequenceItem : MarshalByRefObject, IDisposable
	{
        #region member variables and constructors

        /// <summary>
        /// Defaults to the full type name set in the constructor; Run copies it onto the run object
        /// when that object's own locator is empty or still equal to its short type name.
        /// </summary>
        private string m_locator;
        private string m_reportingName;
        /// <summary>
        /// Changed only through SetRunObject, which moves the state-change subscriptions along with
        /// the object.
        /// </summary>
        private object m_runObject;
        /// <summary>
        /// Step request for the next run; UserRun hands it to a SequenceExecutable run object and
        /// then resets it to None, so each request is used by one run only.
        /// </summary>
        private StepKind m_stepRequest;
        private Outcome m_itemOutcome;
        /// <summary>
        /// Backing value for ItemState; the public State reports it only when the run object is not
        /// a TmExecutable.
        /// </summary>
        private TmExecutableState m_itemState = TmExecutableState.Created;
        private bool m_autoCleanup = true;
        /// <summary>
        /// Re-entry guard for UserClearOutcome while the run object's ClearOutcome is in progress.
        /// </summary>
        private bool m_ClearingRunObjectOutcome;
        protected bool m_enabled = true;
        private bool m_selected = true ;
        private bool m_breakEnabled;
        /// <summary>
        /// Starts true so the first Run assembles; Assemble clears it once UserAssemble succeeds.
        /// </summary>
        private bool m_assemblyNeeded = true;
        /// <summary>
        /// Re-entry guard so a child state change raised again during its own rebroadcast is
        /// dropped instead of recursing.
        /// </summary>
        private bool m_RebroadcastingChildStateChange = false;

        public SequenceItem()
        {
            // GetType().ToString() gives the namespace-qualified name, for a plain instance
            // "Agilent.TMFramework.Sequencing.SequenceItem", used for both names until they are
            // set.
            m_reportingName = this.GetType().ToString();
            m_locator = m_reportingName;
        }
        #endregion

        #region public methods and properties

        public bool AutoCleanup
        {
            get { return m_autoCleanup; }
            set { m_autoCleanup = value; }
        }

        public String Locator
        {
            get { return m_locator; }
            set { m_locator = value; }
        }

        public String ReportingName
        {
            get { return m_reportingName; }
            set { m_reportingName = value; }
        }

        /// <summary>
        /// Only true can be set from outside; assigning false is ignored, so a new assembly can be
        /// requested but not cancelled, and ResetAssemblyNeeded is the only way to clear the flag.
        /// </summary>
        public bool AssemblyNeeded
        {
            get { return m_assemblyNeeded; }
            set
            {
                if (value == true)
                {
                    m_assemblyNeeded = true;
                }
            }
        }

        #endregion

        #region virtual functions

        protected void ResetAssemblyNeeded()
        {
            m_assemblyNeeded = false;
        }

        /// <summary>
        /// Runs the run object only when it implements ITmExecutable; any other object, or null,
        /// makes this a no-op, which Run then reports as NoOutcomeActionExecuted unless a subclass
        /// set an outcome. Any exception is rethrown as ArgumentException naming this item, with
        /// the original kept as the inner exception.
        /// </summary>
        protected virtual void UserRun()
        {
            try
            {
                ITmExecutable tmExecutable = m_runObject as ITmExecutable;
                if (tmExecutable == null)
                {
                    return;
                }

                if (tmExecutable is SequenceExecutable)
                {
                    ((SequenceExecutable)tmExecutable).StepRequested = StepRequested;
                }
                StepRequested = StepKind.None;
                tmExecutable.Run();
            }
            catch (System.Exception ex)
            {
                throw new ArgumentException(
                    string.Format("Exception caught while Running {0}", m_reportingName),
                    ex);
            }
        }

        /// <summary>
        /// Returns true at once when no assembly is needed. On success it passes AutoCleanup to a
        /// TmExecutable run object, clears the flag so later runs skip assembly, and returns to
        /// Idle; on failure it sets Error outcome and state and returns false so Run stops. An
        /// exception from UserAssemble propagates to Run's catch.
        /// </summary>
        private bool Assemble()
        {
            if (AssemblyNeeded == true)
            {
                ItemState = TmExecutableState.Assembling;

                if (UserAssemble())
                {
                    // Read after UserAssemble, so a run object created during assembly also
                    // receives the AutoCleanup setting.
                    TmExecutable tmExecutable = RunObject as TmExecutable;
                    if (tmExecutable != null)
                    {
                        tmExecutable.AutoCleanup = AutoCleanup;
                    }
                    ResetAssemblyNeeded();
                    ItemState = TmExecutableState.Idle;
                    return true;
                }
                else
                {
                    // User Assembly has failed
                    ItemOutcome = Outcome.Error;
                    ItemState = TmExecutableState.Error;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Override this to perform preparations before running. Return true if
        /// the user assembly has succeeded. If the assembly fails then throw an exception
        /// or return false. The return values is a method of communicating to the user
        /// thread that the run cannot succeed
        /// </summary>
        protected virtual bool UserAssemble()
        {
            return true;
        }

        #endregion

        #region public methods and properties

        /// <summary>
        /// Serializes Run calls on this item; Clear and ClearOutcome do not take this lock.
        /// </summary>
        protected object m_synchLock = new object();

        public void Run()
        {
            // Any earlier Dispose call, even one still in progress, makes Run throw.
            if (m_disposeCount > 0)
            {
                throw new ComponentModel.Exceptions.ObjectDisposedException("Run called after disposing the sequence item.");
            }

            lock (m_synchLock)
            {
                try
                {
                    // A failed assembly returns quietly; the Error state and outcome set by
                    // Assemble stand as the result.
                    if (Assemble() == false) return;
                    ITmComponent tmComponent = m_runObject as ITmComponent;
                    if (tmComponent != null)
                    {
                        // Only fills in names the run object lacks, so names set on it directly
                        // are kept.
                        if (tmComponent.ReportingName == null ||
                            tmComponent.ReportingName.Length == 0)
                            tmComponent.ReportingName = m_reportingName;

                        // A locator equal to the run object's short type name is treated as unset
                        // and replaced.
                        if (tmComponent.Locator == null ||
                            tmComponent.Locator.Length == 0 ||
                            tmComponent.Locator == tmComponent.GetType().Name)
                            tmComponent.Locator = m_locator;
                            
                    }
                    // NoStepSinceClear marks that nothing has set an outcome yet; if UserRun
                    // leaves it unchanged, it becomes NoOutcomeActionExecuted below.
                    ItemOutcome = Outcome.NoStepSinceClear;
                    ItemState = TmExecutableState.Running;
                    UserRun();
                    if (ItemOutcome == Outcome.NoStepSinceClear)
                    {
                        ItemOutcome = Outcome.NoOutcomeActionExecuted;
                    }
                    // Resets the run object's step request after the run so it does not carry into
                    // the next one.
                    if (RunObject is SequenceExecutable)
                    {
                        ((SequenceExecutable)RunObject).StepRequested = StepKind.None;
                    }
                    // Both states are set in turn so ChildStateChanged listeners see Completing
                    // before Completed.
                    ItemState = TmExecutableState.Completing;
                    ItemState = TmExecutableState.Completed;
                }
                catch (Exception)
                {
                    // On failure the item walks through Completing and Completed to Error, so
                    // listeners see the same completion steps as a normal run before the error,
                    // and the exception is rethrown unchanged.
                    ItemOutcome = Outcome.Error;
                    ItemState = TmExecutableState.Completing;
                    ItemState = TmExecutableState.Completed;
                    ItemState = TmExecutableState.Error;
                    throw;
                }
            }
        }

        /// <summary>
        /// This property is used to control stepping by wrappers like SequenceGroup.
        /// </summary>
        public StepKind StepRequested
        {
            get { return m_stepRequest; }
            set { m_stepRequest = value; }
        }

        /// <summary>
        /// Reads through to an ITmExecutable run object; the item's own outcome shows only when
        /// there is no such object, whereas Run's own check uses ItemOutcome.
        /// </summary>
        public virtual Outcome Outcome
        {
            get 
            {
                ITmExecutable exec = m_runObject as ITmExecutable;
                if (exec != null)
                {
                    return exec.Outcome;
                }
                return m_itemOutcome;
            }
        }

        protected Outcome ItemOutcome
        {
            get { return m_itemOutcome; }
            set { m_itemOutcome = value; }
        }



        /// <summary>
        /// Reads through to a TmExecutable run object, so in that case the transitions Run sets on
        /// ItemState do not show here.
        /// </summary>
        public TmExecutableState State
        {
            get
            {
                if (RunObject != null && RunObject is TmExecutable)
                {
                    return ((TmExecutable)RunObject).State;
                }
                return m_itemState;
            }
        }

        protected TmExecutableState ItemState
        {
            get { return m_itemState; }
            set
            {
                TmExecutableState oldState = m_itemState;
                m_itemState = value;

                // Raises ChildStateChanged with a null child only when the run object is not a
                // TmExecutable; otherwise the run object's own StateChanged is already relayed by
                // TmExecutableStateChanged, and listeners would get two notices.
                if (m_childStateChanged != null)
                {
                    // special case: if there is no run object.
                    if (RunObject == null || !(RunObject is TmExecutable))
                    {
                        m_childStateChanged(this, new TmExecutableChildStateChangeEventArgs(null, oldState, m_itemState));
                    }
                }
            }
        }

        protected virtual void UserClear()
        {
        }

        /// <summary>
        /// Clears the run object through ITmExecutable when it has it, otherwise through
        /// ITmComponent, then runs the subclass hook, passing from Clearing back to Idle.
        /// </summary>
        public void Clear()
        {
            ItemState = TmExecutableState.Clearing;
            ItemOutcome = Outcome.None;
            if (RunObject != null && RunObject is ITmExecutable)
            {
                ((ITmExecutable)RunObject).Clear();
            }
            else if (RunObject != null && RunObject is ITmComponent)
            {
                ((ITmComponent)RunObject).Clear();
            }
            UserClear();
            ItemState = TmExecutableState.Idle;
        }

        public void ClearOutcome()
        {
            ItemOutcome = Outcome.None;
            UserClearOutcome();
        }

        protected virtual void UserClearOutcome()
        {
            // The flag stops a loop if the run object's ClearOutcome calls back into this item;
            // the finally resets it even when that call throws.
            if (!m_ClearingRunObjectOutcome && RunObject != null && RunObject is ITmExecutable)
            {
                try
                {
                    m_ClearingRunObjectOutcome = true;
                    ((ITmExecutable)RunObject).ClearOutcome();
                }
                finally
                {
                    m_ClearingRunObjectOutcome = false;
                }
            }
            ItemOutcome = Outcome.None;
        }

        public object RunObject
        {
            get { return m_runObject; }
        }

        /// <summary>
        /// Unhooks the old run object's handlers before replacing it and hooks the new one, so
        /// events from a previous run object stop reaching this item. Only TmExecutable objects are
        /// subscribed, ChildStateChanged only when they also implement ISequenceControl, and
        /// passing null just unhooks.
        /// </summary>
        protected void SetRunObject(object value)
        {
            if (m_runObject != null && m_runObject is TmExecutable)
            {
                ((TmExecutable)m_runObject).StateChanged -= TmExecutableStateChanged;
            
                if (m_runObject is ISequenceControl)
                {
                    ((ISequenceControl)m_runObject).ChildStateChanged -= TmExecutableChildStateChanged;
                }
            }
            m_runObject = value;
            if (m_runObject != null && m_runObject is TmExecutable)
            {
                ((TmExecutable)m_runObject).StateChanged += TmExecutableStateChanged;

                if (m_runObject is ISequenceControl)
                {
                    ((ISequenceControl)m_runObject).ChildStateChanged += TmExecutableChildStateChanged;
                }
            }
        }

        /// <summary>
        /// Relays the run object's state change as a child state change, with this item as sender
        /// and the run object as the child.
        /// </summary>
        protected virtual void TmExecutableStateChanged(
            object sender,
            TmExecutableStateChangeEventArgs e)
        {
            if (m_childStateChanged != null)
            {
                m_childStateChanged(
                    this, 
                    new TmExecutableChildStateChangeEventArgs((TmExecutable)sender, e.PreviousState, e.State));
            }
        }

        /// <summary>
        /// This carefully isolates the rebroadcasting of the event from the child to a profile.
        /// It changes the signature of the event to be the child and calls the event accordingly.
        /// </summary>
        protected void TmExecutableChildStateChanged(object sender, TmExecutableChildStateChangeEventArgs e)
        {
            // Unlike TmExecutableStateChanged, the original sender is passed on unchanged.
            if (m_RebroadcastingChildStateChange == false && m_childStateChanged != null)
            {
                try
                {
                    m_RebroadcastingChildStateChange = true;
                    m_childStateChanged(sender, e);
                }
                finally
                {
                    m_RebroadcastingChildStateChange = false;
                }
            }
        }

        /// <summary>
        /// This is the private event for child state changes.
        /// </summary>
        private event TmExecutableChildStateChangeEventHandler m_childStateChanged;

        /// <summary>
        /// This is the accessor for the state changed event.
        /// </summary>
        public event TmExecutableChildStateChangeEventHandler ChildStateChanged
        {
            add
            {
                m_childStateChanged += value;
            }
            remove
            {
                m_childStateChanged -= value;
            }
        }
     
        /// <summary>
        /// Read-only here; subclasses change it through the protected field.
        /// </summary>
        public bool Enabled
        {
            get { return m_enabled; }
        }

        public bool Selected
        {
            get { return m_selected; }
            set { m_selected = value; }
        }

        public bool BreakEnabled
        {
            get { return m_breakEnabled; }
            set { m_breakEnabled = value; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Counts Dispose calls; any non-zero value means disposed, which Run checks.
        /// </summary>
        protected int m_disposeCount = 0;

        protected virtual void Dispose(bool disposing)
        {
            // Interlocked.Increment lets only the first call, even across threads, do the work;
            // later calls return at once.
            if (System.Threading.Interlocked.Increment(ref m_disposeCount) != 1)
            {
                return;
            }

            if (disposing)
            {
                // The run object is disposed before its handlers are unhooked.
                IDisposable disposer = m_runObject as IDisposable;
                if (disposer != null)
                {
                    disposer.Dispose();
                }
                // Unhooks tm executable event handlers and sets runobject to null.
                SetRunObject(null);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Uses the public State and Outcome, so the text shows the run object's values when there
        /// is one.
        /// </summary>
        public override string ToString()
        {
            string display = String.Format("{0} State = '{1}', Outcome = '{2}'",
                ReportingName, State.ToString(),
                Outcome.ToString());
            return display;
        }
	}
}
