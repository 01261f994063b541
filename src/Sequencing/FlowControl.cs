using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Configuration;
using Agilent.TMFramework.ComponentModel.Exceptions;
using Agilent.TMFramework.ComponentModel.Utility;

namespace Agilent.TMFramework.Sequencing
{
	/// <summary>
	/// Runs named lists of SequenceItems and forwards stop, abort, pause and resume to the item or
	/// child flow control that is currently active. By default there is one list, "Items".
	/// </summary>
	public class FlowControl : SequenceExecutable, ISequenceControl
	{
		protected const string s_itemSequenceName = "Items";
		protected const int s_startItemIndex = 0;


		public FlowControl(IContainer container) : base (container)
		{
			// AddItemLists is virtual and called from the constructor. An override therefore runs
			// before the derived constructor body and must not depend on derived fields set there.
			AddItemLists();
		}
		public FlowControl()
		{
			AddItemLists();
		}

		public override string ToString()
		{
			return ReportingName + ".Run()";
		}

		// setting up croot to be general for marking sub-component situations
		private Sequence m_root = null;

		/// <summary>
		/// This property is used to indicate the top-level of a sequence.
		/// </summary>
		public Sequence Root
		{
		    get { return m_root; }
		    set { m_root = value; }
		}

		/// <summary>
		/// Shared by all flow controls. It is compared against Root.FailingItems, so the limit
		/// counts failures across the whole tree, not just this list.
		/// </summary>
		private static ThresholdPolicySwitch s_stopOnFailCountSwitch
		    = new ThresholdPolicySwitch("Sequencing", "Stop On Fail Count");

		/// <summary>
		/// Pause and Resume lock the same monitor, so a resume cannot interleave with a pause in
		/// progress.
		/// </summary>
		protected object m_synchLock = new object();

		protected string m_currentSequenceName = String.Empty;

		protected static bool NoStopOnFail
		{
		    get { return s_stopOnFailCountSwitch.HasNoThreshold; }
		}

		protected static int StopOnFailCount
		{
			get {return s_stopOnFailCountSwitch.Threshold;}
		}

		private string m_runPolicy = String.Empty;
		public string RunPolicy
		{
			get { return m_runPolicy; }
			set { m_runPolicy = value; }
		}

		public static string CallSummary(string flowName, PropertyDescriptorCollection properties)
		{
			return flowName + ".Run()";
		}


		// key is the sequence name (string), 
		// value is a SequenceItemCollection
		protected SortedList m_sequences = new SortedList();
		public SortedList Sequences
		{
		    get { return m_sequences; }
		}

		protected virtual void AddItemLists()
		{
			AddItemLists(FlowControlItemListNames);
		}
		
		protected void AddItemLists(string[] itemListNames)
		{
			foreach (string itemListName in itemListNames)
			{
				// Assigning by key replaces an existing list of the same name instead of throwing,
				// as SortedList.Add would.
				m_sequences[itemListName] = new SequenceItemCollection();
			}
		}
		
		public static string[] FlowControlItemListNames
		{
			// A new array is returned on each call, so callers cannot alter the default names.
			get { return new string[] { s_itemSequenceName }; }
		}

		protected override void UserPublishResult()
		{
			// PublishedOutcome turns a still-DidNotRun outcome into Pass before the end record is
			// written.
			SetOutcome(PublishedOutcome());
			base.UserPublishResult();
		}

		public override void Stop()
		{
			base.Stop();
			// When a child flow control is Running, Pausing or Paused, only the child is stopped
			// and the current item is left to it.
			if (m_currentChildFlowControl != null)
			{
				if (m_currentChildFlowControl.State == TmExecutableState.Running
					|| m_currentChildFlowControl.State == TmExecutableState.Pausing
					|| m_currentChildFlowControl.State == TmExecutableState.Paused)
				{
					m_currentChildFlowControl.Stop();
					return;
				}
			}

			// if the sequenceItem is an executable, call its Stop()
			ITmExecutable curExecutable = null;
			if (m_currentSequenceItem != null)
				curExecutable = m_currentSequenceItem.RunObject as ITmExecutable;
			if (curExecutable != null)
			{
				if (curExecutable.State == TmExecutableState.Paused
					|| curExecutable.State == TmExecutableState.Pausing
					|| curExecutable.State == TmExecutableState.Running)
					curExecutable.Stop();
			}

		}

		public override void Abort()
		{
			base.Abort();

			// Same forwarding rule as Stop: an active child flow control takes the abort instead
			// of the current item.
			if (m_currentChildFlowControl != null)
			{
				if (m_currentChildFlowControl.State == TmExecutableState.Running
					|| m_currentChildFlowControl.State == TmExecutableState.Pausing
					|| m_currentChildFlowControl.State == TmExecutableState.Paused)
				{
					m_currentChildFlowControl.Abort();
					return;
				}
			}

			// run down or current item list. item should always be set. 
			// if the sequenceItem is an executable, call its Abort()
			ITmExecutable curExecutable= null;
			if (m_currentSequenceItem != null)
				curExecutable = m_currentSequenceItem.RunObject as ITmExecutable;
			if (curExecutable != null)
			{
				if (curExecutable.State == TmExecutableState.Paused
					|| curExecutable.State == TmExecutableState.Pausing
					|| curExecutable.State == TmExecutableState.Running)
					curExecutable.Abort();
			}
		}


		#region synchronized methods
		public override void Pause()
		{
			lock(m_synchLock) 
			{
				// A repeated request while already pausing is ignored, so the item is not asked to
				// pause twice.
				if(State == TmExecutableState.Pausing)
					return;
				base.Pause();

				// if the sequenceItem is an executable, call its 
				// "Pause()" method.
				ITmExecutable curExecutable= null;
				if (m_currentSequenceItem != null)
					curExecutable = m_currentSequenceItem.RunObject as ITmExecutable;
				if (curExecutable != null)
				{
					// Only a running item is paused. An item already pausing or paused is left
					// alone.
					if (curExecutable.State == TmExecutableState.Running)
						curExecutable.Pause();
				}

				// Don't think there's anything more to do, the run engine
				// will stop this thread at its next pause point (this 
				// can't be a pause point, since it HAD TO BE INSIDE AN ITEM!)
			}

		}

		// this method must be synchronized as Pause() is synchronized and uses the same monitor
		public override void Resume() 
		{
			lock(m_synchLock) 
			{
				base.Resume();
			
				if (m_currentChildFlowControl != null)
				{
					// The step request is copied down before resuming, so single stepping
					// continues at the child's level.
					m_currentChildFlowControl.StepRequested = StepRequested;
					m_currentChildFlowControl.Resume();
				}
				else
				{
					// if the sequenceItem is an executable, call its Resume()
					ITmExecutable curExecutable= null;
					if (m_currentSequenceItem != null)
						curExecutable = m_currentSequenceItem.RunObject as ITmExecutable;
					if (curExecutable != null)
					{
						// Only a paused item is resumed, and a SequenceExecutable item inherits
						// the step request first.
						if (curExecutable.State == TmExecutableState.Paused)
						{
							SequenceExecutable seqExec = curExecutable as SequenceExecutable;
							if (seqExec != null)
								seqExec.StepRequested = StepRequested;
							curExecutable.Resume();
						}
					}
				}
			}
		}
		#endregion

		protected override void UserClear(bool toUnassembled)
		{
			m_currentSequence = null;

			m_nextSequenceItemIndex = s_startItemIndex;
			m_currentSequenceName = String.Empty;

			m_currentSequenceItem = null;
			m_currentChildFlowControl = null;

			// call 'CleanUp()' to all children
			foreach (DictionaryEntry de in Sequences)
			{
				SequenceItemCollection seqList = (SequenceItemCollection)de.Value;
				foreach(SequenceItem item in seqList)
				{
					// Only Uninitialized or Ended items are cleared. Items still running or paused
					// are left as they are.
					if ((item.State == TmExecutableState.Uninitialized) || (item.State == TmExecutableState.Ended))
						item.Clear();
				}
			}
			base.UserClear(toUnassembled);
		}

		protected override void UserClearOutcome()
		{
			// Before Assembled the item lists are not walked.
			if (State >= TmExecutableState.Assembled)
			{
				foreach (DictionaryEntry de in Sequences)
				{
					SequenceItemCollection seqList	
						= (SequenceItemCollection)de.Value;
					foreach (SequenceItem item in seqList)
					{
						item.ClearOutcome();
					}
				}
			}
		}

		/*
		 * Since this class calls 'Dispose(Component)' on each
		 * sequence child, we need to override the 'Dispose(bool)'
		 * method here.
		 */

		/// <summary>
		/// The dispose count for the flow control.  This is used to ensure that
		/// the contained <see cref="SequenceItem">sequence items</see> are only
		/// disposed once.
		/// </summary>
		private int m_flowControlDisposeCount = 0;

		protected override void Dispose(bool disposing)
		{
			// The flow control dispose count is used to ensure that the child
			// sequence items are only disposed once.
			if (Interlocked.Increment(ref m_flowControlDisposeCount) != 1)
				return;

			// Items are disposed only on explicit disposal, not from a finalizer. A later Dispose
			// call returns at once and never reaches base.Dispose again.
			if (disposing && Sequences != null)
			{
				foreach (DictionaryEntry de in Sequences)
				{
					SequenceItemCollection seqList
						= (SequenceItemCollection) de.Value;
					foreach (SequenceItem item in seqList)
						item.Dispose();
				}
			}

			base.Dispose(disposing);
		}

 
		/*
		 *  Member variables and accessors for Sequence control.
		 */
		private SequenceItemCollection m_currentSequence
		    = null;

		private int m_nextSequenceItemIndex = 0;

		public string CurrentSequenceName
		{
		    get { return m_currentSequenceName; }
		}

		private SequenceItem m_currentSequenceItem = null;

		public SequenceItem CurrentSequenceItem
		{
		    get
		    {
                // Through nested child flow controls this resolves to the innermost item being
                // run.
                if (m_currentChildFlowControl != null)
                    return m_currentChildFlowControl.CurrentSequenceItem;

                return m_currentSequenceItem;
		    }
		}

		/*
		 *  Methods and supporting methods for going through sequences.
		 */
		private FlowControl m_currentChildFlowControl = null;

		// Method used to determine whether the current sequence
		//  has been completely run or not
		protected virtual bool SequenceListDone()
		{
			if (m_currentSequence == null) 
				return true;

			// An index equal to Count still counts as not done. The next GetNextSequenceItem call
			// returns null for it.
			if (m_nextSequenceItemIndex < 0 
				|| m_nextSequenceItemIndex > m_currentSequence.Count)
			{
				return true;
			}

			return false;
		}

		// This method grabs the next SequenceItem to be run
		protected SequenceItem GetNextSequenceItem()
		{
			try
			{
				// This is cleared first, so that with no list or past the end CurrentSequenceItem
				// is null.
				m_currentSequenceItem = null;
				if (m_currentSequence == null) 
					return null;

				if (m_nextSequenceItemIndex >= m_currentSequence.Count)
				{
					return null;
				}

				m_currentSequenceItem = m_currentSequence[m_nextSequenceItemIndex];
				// The index advances only when an item is returned. For example, with 3 items and
				// index 2 the third item is returned and the index becomes 3.
				++m_nextSequenceItemIndex;

				return m_currentSequenceItem;
			}
			catch (ArgumentOutOfRangeException)
			{
				// An out-of-range index from the indexer, such as a negative one, yields null
				// instead of an exception.
				return null;
			}
		}

		private event TmExecutableChildStateChangeEventHandler m_childStateChanged;
		public event TmExecutableChildStateChangeEventHandler ChildStateChanged
		{
			add { m_childStateChanged += value; }
			remove { m_childStateChanged -= value; }
		}

		// In addition to setting start point, this function
		// should reset to default values any pertinant information
		// for a new sequence item run through used in exec.Run().
		protected virtual void SetStartPoint(string sequenceName, int itemIndex)
		{
			m_currentSequenceName = sequenceName;
			// An unknown name leaves m_currentSequence null, and SequenceListDone then reports the
			// list as done. The index is not range-checked.
			m_currentSequence = (SequenceItemCollection) m_sequences[sequenceName];
			m_nextSequenceItemIndex = itemIndex;			
		}

		protected virtual void RunFromItem(string sequenceName, int itemIndex)
		{
		}

		#region public methods for Selected property on items
		public void SelectAll(string sequenceName)
		{
			SequenceItemCollection seqList = (SequenceItemCollection) m_sequences[sequenceName];

			if (seqList != null)
			{
				foreach(SequenceItem si in seqList)
				{
					si.Selected = true;
				}
			}
		}

		public void SelectAll()
		{
			foreach (SequenceItemCollection seqList in Sequences.Values)
			{
				foreach(SequenceItem si in seqList)
				{
					si.Selected = true;
				}
			}
		}

		public void UnselectAll(string sequenceName)
		{
			SequenceItemCollection seqList = (SequenceItemCollection) m_sequences[sequenceName];

			if (seqList != null)
			{
				foreach(SequenceItem si in seqList)
				{
					si.Selected = false;
				}
			}
		}

		protected void CleanupFromItem(string sequenceName, int itemStartIndex)
		{
			SequenceItemCollection seqList = (SequenceItemCollection) m_sequences[sequenceName];
			if (seqList == null)
				return;

			Stack tmComponentStack = new Stack();
			ITmComponent tmComponent = null;

			SequenceItem item = null;

			// Components are pushed in list order and popped afterwards, so cleanup runs in
			// reverse order, last item first.
			for (int i = itemStartIndex; i < seqList.Count; ++i)
			{
				item = seqList[i];
				tmComponent = item.RunObject as ITmComponent;
				if (tmComponent != null)
				{
					if (tmComponent.State != TmExecutableState.Uninitialized)
						tmComponentStack.Push(tmComponent);
				}
			}

			while (tmComponentStack.Count > 0)
			{
				tmComponent = (ITmComponent) tmComponentStack.Pop();
				// The state is checked again when popping, because an earlier Cleanup may have
				// changed it.
				if (tmComponent.State != TmExecutableState.Uninitialized)
					tmComponent.Cleanup();
			}
		}

		public void UnselectAll()
		{
			foreach (SequenceItemCollection seqList in Sequences.Values)
			{
				foreach(SequenceItem si in seqList)
				{
					si.Selected = false;
				}
			}
		}
		#endregion methods dealing with Selected
		
		#region Run methods, helper methods

		/// <summary>
		/// Fail, Aborted and Stopped can only raise the sequence outcome, by enum order. Passes,
		/// conditional or not, keep it. DidNotRun and any other value, including Done, force
		/// Aborted.
		/// </summary>
		protected virtual Outcome ItemOutcomeImpact(Outcome itemOutcome, Outcome currentSeqOutcome)
		{
		    switch (itemOutcome)
		    {
				case Outcome.Fail:
				case Outcome.Aborted:
				case Outcome.Stopped:
					if (itemOutcome > currentSeqOutcome)
						return itemOutcome;
					else
						return currentSeqOutcome;

				case Outcome.Pass:
				case Outcome.ConditionallyPassed:
				case Outcome.ConditionallyFailed:
					return currentSeqOutcome;
				case Outcome.DidNotRun:
					return Outcome.Aborted;
				default: // undefined
					return Outcome.Aborted;
			}
		}

		protected virtual Outcome PublishedOutcome()
		{
			// An outcome that never moved off DidNotRun is published as Pass.
			if (Outcome == Outcome.DidNotRun)
			    return Outcome.Pass;

			return Outcome;
		}

		protected virtual void SetOutcomeOnStop()
		{
		}


		// Helper routine to actually run the sequenceItem
		protected virtual void RunSequenceItem(SequenceItem seqItem)
		{
			try
			{
				if(!ItemShouldRun(seqItem))
					return;

				// Breakpoints are checked before the item starts, so the pause comes ahead of the
				// item. The item then inherits the step request.
				BreakCheck(seqItem.BreakEnabled);
				seqItem.StepRequested = StepRequested;

				seqItem.Run();

				// sanity check...
				if (SequenceExecutable.PublishingLevel == ResultsLevel.None
					&& seqItem.Outcome != Outcome.Pass 
					&& seqItem.Outcome != Outcome.Done)
				{
					// With publishing off, an item ending in anything other than Pass or Done is
					// turned into an error.
					throw new ArgumentException(string.Format(
						"Unpublished outcome cannot be '{0}'.",
						seqItem.Outcome.ToString()));
				}

				PauseService.Check(this);
			}
			catch(Exception e)
			{
			    // The innermost exception decides what happens. Aborts and stops are rethrown
			    // unwrapped, so callers see their type rather than an ArgumentException.
			    var tie = e;
				while(tie.InnerException != null)
					tie = tie.InnerException;

				// NOTE: AbortedException is hierarchically necessary, but
				// doesn't get thrown properly.
				if (tie is AbortedException 
					|| tie is ThreadAbortException
					|| tie is StoppedException)
				{
					// Both aborts and stops leave this flow control Aborted.
					SetOutcome(Outcome.Aborted);
					throw tie;
				}

				// Everything else is wrapped with the flow control and item names, and the
				// original stays as InnerException.
				throw new ArgumentException(string.Format(
					"Exception caught in '{0}' while attempting to run item '{1}'",
					ReportingName, seqItem.ReportingName), e);
			}
		}

		// Seperate check blocks allow easier viewing/modifying of conditions
		protected virtual bool ItemShouldRun(SequenceItem item)
		{
			if(item == null)
				return false;

			// A null item, or one that is disabled or unselected, is skipped.
			if(item.Enabled && item.Selected)
				return true;
			
			return false;
		}
		
		protected virtual bool StopNow(Outcome seqOutcome, TmExecutableState seqState)
		{
			bool retVal = false;

			// Running out of items returns before the pause check.
			if(SequenceListDone())
				return true;

			PauseService.Check(this);

			// If this is the root sequence (implying that we have run down 
			// the chain of simple sequences becoming progressively more complex,
			// and now we are at the root.  Another possibility here is that
			// sequences can be something other than top-down, in which case
			// a new design will have to be implemented.

			if (!NoStopOnFail && Root != null && Root.FailingItems >= StopOnFailCount)
			{
				// The fail limit applies only when a threshold is set and Root is assigned. For
				// example, with a count of 3 the run stops once the root reports 3 failing items.
				retVal = true;
			}

		    switch (seqOutcome)
		    {
				case Outcome.Aborted:
				case Outcome.Stopped:
					retVal = true;
					break;
			}

			// This relies on the enum order of TmExecutableState: anything below Running, or at
			// Stopping and above, ends the loop.
			if(State < TmExecutableState.Running || State >= TmExecutableState.Stopping)
			{
				retVal = true;
			}

			// Every stop clears a pending step request, so it does not carry over into a later
			// run.
			if(retVal)
				StepRequested = StepKind.None;

			return retVal;
		}

		#endregion Run methods, helper methods
		
		//*** handle the child items and their collections

		public void AddSequenceItem(string itemListName, SequenceItem sequenceItem)
		{
			SequenceItemCollection items = (SequenceItemCollection) m_sequences[itemListName];

			// An unknown list name or a null item is ignored without error.
			if ((items != null) && (sequenceItem != null))
			{
				items.Add(sequenceItem);
                sequenceItem.ChildStateChanged += new TmExecutableChildStateChangeEventHandler(SequenceItemEventListener);
			}
		}

		public void ReplaceSequenceItemList(string itemListName, SequenceItemCollection newList)
		{
			if ((newList == null) || (itemListName == null) || (itemListName.Length == 0))
				return;

			// unregister events related to existing list
			SequenceItemCollection prevList = (SequenceItemCollection) m_sequences[itemListName];
			if (prevList != null)
			{
				foreach (SequenceItem item in prevList)
				{
					// Removing with a new delegate works because delegates to the same method and
					// target compare equal.
					item.ChildStateChanged -= new TmExecutableChildStateChangeEventHandler(SequenceItemEventListener);
				}
				// The old list object itself is emptied, so anyone still holding it sees no items,
				// unless it is the list being stored again.
				if (prevList != newList)
					prevList.Clear();
			}

			// set the newly provided list to be the new list.
			m_sequences[itemListName] = newList;

			// add item events to list.
			foreach (SequenceItem item in newList)
			{
				item.ChildStateChanged += new TmExecutableChildStateChangeEventHandler(SequenceItemEventListener);
			}
		}

		protected void RegisterChildFlowControlEvents(FlowControl childFlowControl)
		{
			if (childFlowControl == null)
				return;

			childFlowControl.StateChanged += new TmExecutableStateChangeEventHandler(ChildFlowControlEventListener);
		}

		protected void UnregisterChildFlowControlEvents(FlowControl childFlowControl)
		{
			if (childFlowControl == null)
				return;

			childFlowControl.StateChanged -= new TmExecutableStateChangeEventHandler(ChildFlowControlEventListener);
		}


		protected void ChildFlowControlEventListener(object sender, TmExecutableStateChangeEventArgs e)
		{
			// Child flow-control state changes are re-raised as child events with the child as the
			// event's child and this as sender.
			if (m_childStateChanged != null)
				m_childStateChanged(this, new TmExecutableChildStateChangeEventArgs((TmExecutable)sender, e.PreviousState, e.State));

			TmExecutableChildEventListener(sender, e);
		}

		// helper to initialize and run a child serial flow control.
		protected void RunChildSerialFlowControl(SerialFlowControl childFlowControl, string itemListName)
		{
			m_currentSequenceName = itemListName;
			m_currentChildFlowControl = childFlowControl;
			childFlowControl.StepRequested = StepRequested;
			PolicyOverride childRunPolicyOverride = null;
			try
			{
				// An empty RunPolicy means no override. Otherwise the override is reset in
				// finally, even if the child run throws.
				if (RunPolicy != String.Empty)
					childRunPolicyOverride = new PolicyOverride(RunPolicy, true);
				childFlowControl.Run();
			}
			finally
			{
				if (childRunPolicyOverride != null)
					childRunPolicyOverride.Reset();
				m_currentChildFlowControl = null;
				m_currentSequenceName = String.Empty;
			}
		}

		protected void ClearChildSerialFlowControl( SerialFlowControl childFlowControl )
		{
			if( childFlowControl != null )
			{
				//ready to run AND ended...
				if( (childFlowControl.State == TmExecutableState.Uninitialized) || (childFlowControl.State == TmExecutableState.Ended) ) 
				{
					childFlowControl.Clear();
				}
			}

		}

		#region Pause/Resume helper methods

		private void BreakCheck(bool breakStatus)
		{
			// A breakpoint pauses unless the request is to step out. Step into and step over pause
			// before every item, regardless of the break flag.
			if((breakStatus && StepRequested != StepKind.OutOf)
				|| StepRequested == StepKind.Into || StepRequested == StepKind.Over)
			{
				Pause();

				// sanity check...
				PauseService.Check(this);
			}		
		}

		protected override void PauseCompleted(object sender, PauseCompleteEventArgs e)
		{
		    // Reaching a breakpoint consumes the step request, so each step command advances only
		    // one item.
		    if (e.CompletedRequest == PausePointKind.BreakpointPausePoint
                && StepRequested != StepKind.None)
		    {
		        StepRequested = StepKind.None;
			}

			base.PauseCompleted(sender, e);
		}
		#endregion
		
		// helper method, different item type than child event
		protected void SequenceItemEventListener(object sender, TmExecutableChildStateChangeEventArgs e)
		{
			// Item events are forwarded with the item as sender, unlike
			// ChildFlowControlEventListener.
			if (m_childStateChanged != null)
				m_childStateChanged(sender, e);

			// A pausing child pulls this whole flow control into pausing unless it already is.
			// That event is then not passed on to TmExecutableChildEventListener.
			if ((e.State == TmExecutableState.Pausing) && (State != TmExecutableState.Pausing))
			{
				//Test Engine Bug 6243:
				//treat breaking and pausing the same here-if a child is breaking, then the entire Run()
				//will go to pausing when all children are breaking or paused.
				Pause();
				return;
			}

			// we have to create a new child state change event args, this time
			// with the type TmExecutableStateChangeEventArgs.
			TmExecutableStateChangeEventArgs newArgs
			    = new TmExecutableStateChangeEventArgs(e.PreviousState, e.State);

			TmExecutableChildEventListener(sender, newArgs);
		}
	}
}
