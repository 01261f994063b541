using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Utility;
using Agilent.TMFramework.Configuration;
using Agilent.TMFramework.ResultsManagement;

namespace Agilent.TMFramework.Sequencing {
    #region SerialFlowControl

    /// <summary>
    /// Executes test executables serially.
    /// </summary>
    public class SerialFlowControl : FlowControl {

        #region construction and finalization

        ///<summary> Constructor for the SerialFlowControl class. </summary>
        public SerialFlowControl(IContainer container) : base(container) {}

        ///<summary> Constructor for the SerialFlowControl class. </summary>
        public SerialFlowControl() {}

        #endregion

        #region public members

        ///<summary> Fills a string with a text summary of the call that created the FlowControl. </summary>
        public static string CallSummary(string flowName, PropertyDescriptorCollection properties) {
            return FlowControl.CallSummary(flowName, properties);
        }

        #endregion

        #region protected members

        protected override void UserClear(bool toUnassembled) {
            // Resets the start point to the first item so that a later run after a clear starts
            // from the beginning instead of where the last run stopped.
            this.SetStartPoint(s_itemSequenceName, s_startItemIndex);
            base.UserClear(toUnassembled);
        }


        // overrides FlowControl.RunFromItem
        protected override void RunFromItem(string sequenceName, int itemIndex) {

            // The start point has to be set before GetNextSequenceItem so that the first item
            // fetched is the one at itemIndex.
            this.SetStartPoint(sequenceName, itemIndex);

            Agilent.TMFramework.Sequencing.SequenceItem sequenceItem = GetNextSequenceItem();

            PolicyOverride policyOverride = null;
            try {
                // An empty RunPolicy means no override. Any other value stays in force only while
                // the items run, and the finally block always resets it, even when an item throws.
                if (RunPolicy != string.Empty) policyOverride = new PolicyOverride(RunPolicy, true);
                while (!SequenceListDone()) {
                    // A null item ends the loop even when SequenceListDone has not reported the
                    // end of the list yet.
                    if (sequenceItem == null) break;
                    RunSequenceItem(sequenceItem);
                    // Each outcome of an item that ran is folded into the running outcome of this
                    // control, so StopNow judges the result of all items so far and not only the
                    // last one. A skipped item keeps its None, which would count as Aborted.
                    if (ItemShouldRun(sequenceItem)) SetOutcome(ItemOutcomeImpact(sequenceItem.Outcome, this.Outcome));
                    if (this.StopNow(this.Outcome, this.State)) break;
                    sequenceItem = GetNextSequenceItem();
                }
            } finally {
                if (policyOverride != null) policyOverride.Reset();
            }

            // If no item moved the outcome away from Running, including when no item ran at all,
            // the control counts as passed.
            if (this.Outcome == Outcome.Running) SetOutcome(Outcome.Pass);
            
            // Cleanup starts from the same sequence and index as the run, and it is skipped when
            // the loop above throws.
            if (AutoCleanup) this.CleanupFromItem(sequenceName, itemIndex);
        }


        protected override void UserCleanup() {
            CleanupFromItem(s_itemSequenceName, s_startItemIndex);
		}

        protected override void UserRun() {
            RunFromItem(s_itemSequenceName, s_startItemIndex);
        }

        #endregion

        #region private members

        /// <summary>
        /// Turns off per-item AutoCleanup on every item in the item sequence.
        /// </summary>
        void SetDelayedItemCleanup() {
            SequenceItemCollection sequenceItemCollection = this.Sequences[s_itemSequenceName] as SequenceItemCollection;
            foreach (SequenceItem sequenceItem in sequenceItemCollection) sequenceItem.AutoCleanup = false;
        }

        #endregion

    }

    #endregion
}
