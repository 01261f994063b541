using System;
using System.Threading;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ResultsManagement;

namespace Agilent.TMFramework.Sequencing {
	#region TryCatchFlowControl

	/// <summary>
	/// FlowControl subclass that acts like the C# try-catch block. Note that TryCatchFlowControl is a FlowControl subclass, but does not use the 
	/// inherited SequenceItemCollection property to store the executables of the Try or Catch component, because then TryCatchFlowControl could not 
	/// return the results of Try and Catch separately.
	/// </summary>
	public class TryCatchFlowControl : FlowControl {

        #region constants

        ///<summary> Name of the sequence of SequenceItem(s) referred to as TryItems. </summary>
        private const string s_trySequenceName = "TryItems";
        ///<summary> Name of the sequence of SequenceItems referred to as CatchItems. </summary>
        private const string s_catchSequenceName = "CatchItems";

        #endregion

        #region member variables

        private Exception m_exception = null;
        private bool m_ignoreException = false;

        /// <summary>
        /// Both children are built in UserAssemble, so they stay null until the control is
        /// assembled, and Dispose sets them back to null.
        /// </summary>
        private SerialFlowControl m_tryFlowControl = null;
        private SerialFlowControl m_catchFlowControl = null;

        /// <summary>
        /// Only the first Interlocked.Increment returns 1, so only one call to Dispose releases the
        /// children, however many calls are made and from whatever threads.
        /// </summary>
        private int m_tryCatchDisposeCount = 0;

        #endregion

        #region public members

        #region IResultsSource

        public static string[] FlowControlItemListNames { 
            // A new array is returned on each call, so callers cannot change the shared sequence
            // names.
            get { return new string[] { s_trySequenceName, s_catchSequenceName }; }
        }

        public static string CallSummary(string flowName, PropertyDescriptorCollection properties) {
            return FlowControl.CallSummary(flowName, properties); 
        }

        protected override void AddItemLists() { AddItemLists(FlowControlItemListNames); }

        #endregion

        #region construction and finalization

        /// <summary> Constructor for the TryCatchFlowControl class. </summary>
        public TryCatchFlowControl(IContainer container) : base(container) {}

        /// <summary> Constructor for the TryCatchFlowControl class. </summary>
        public TryCatchFlowControl() {}

        #endregion

        #region exception related members

        /// <summary>
        /// Returns the last Exception that was throw while running the TryCatchFlowControl.
        /// </summary>
        public Exception Exception {
            get { return m_exception; }
        }

        /// <summary>
        /// Returns an error message that includes the message of the last exception, which was thrown while running the TryCatchFlowControl.
        /// </summary>
        public string ErrorMessage {
            get { 
                if (m_exception == null) return string.Empty;
                string errorMessage = m_exception.Message;
                Exception exception = m_exception.InnerException;
                // Each inner message goes on its own indented line. For example, an outer "A"
                // wrapping "B" gives "A\r\n  B".
                while (exception != null) {
                    errorMessage += "\r\n  " + exception.Message;
                    exception = exception.InnerException;
                }
                return errorMessage;
            }
        }

        /// <summary>
        /// Returns the type id of the first inner exception. If there is no inner exception, the inner exception type id is the outermost (=last) exception type.
        /// </summary>
        public string InnerExceptionTypeId {
            get {
                if (m_exception != null) {
                    Exception exception = m_exception;
                    // Walks to the innermost exception and returns its type name, or the outer
                    // type when there is no inner exception. Because the loop always returns
                    // first, the line after it is never reached.
                    do {
                        if (exception.InnerException == null) return exception.GetType().FullName;
                        exception = exception.InnerException;
                    } while (exception != null);
                    return m_exception.GetType().FullName;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Enables a user-defined Catch sequence to ignore or handle the exception.
        /// The default value allows Agilent.TMFramework.Sequencing.TryCatchFlowControl to auto-rethrow the exception before it returns from the Catch Sequence.
        /// </summary> 
        public bool IgnoreException {
            get { return m_ignoreException; }
            set { m_ignoreException = value; }
        }

        #endregion

        #endregion

        #region protected members

        protected override void UserAssemble() {
            
            m_tryFlowControl = new SerialFlowControl();
            // Each child serial control runs the Try or Catch list as its own item sequence, which
            // keeps the results of the two lists apart.
            m_tryFlowControl.ReplaceSequenceItemList(s_itemSequenceName, (SequenceItemCollection) Sequences[s_trySequenceName]);
            m_tryFlowControl.ReportingName = s_trySequenceName;
            m_tryFlowControl.Locator = ResultsHelper.AppendFieldPath(this.Locator, s_trySequenceName);
            // The child events are registered here and unregistered in Dispose, so they only need
            // pairing when a child is replaced.
            RegisterChildFlowControlEvents(m_tryFlowControl);

            m_catchFlowControl = new SerialFlowControl();
            m_catchFlowControl.ReplaceSequenceItemList(s_itemSequenceName, (SequenceItemCollection) Sequences[s_catchSequenceName]);
            m_catchFlowControl.ReportingName = s_catchSequenceName;
            m_catchFlowControl.Locator = ResultsHelper.AppendFieldPath(this.Locator, s_catchSequenceName);
            RegisterChildFlowControlEvents(m_catchFlowControl);

        }

        protected override void UserClear(bool toUnassembled) {
                        
            ClearChildSerialFlowControl(m_tryFlowControl);
            ClearChildSerialFlowControl(m_catchFlowControl);

            m_exception = null;
            // IgnoreException goes back to false on every clear and every run, so a Catch sequence
            // must set it again each time it should swallow the error.
            m_ignoreException = false;
            
            base.UserClear(toUnassembled);
        }


        protected override void UserRun() {
            try {

                m_exception = null;
                m_ignoreException = false;

                // A try child left Ended by an earlier run is cleared first so that it can run
                // again.
                if (m_tryFlowControl.State == TmExecutableState.Ended) m_tryFlowControl.Clear();
            
                RunChildSerialFlowControl(m_tryFlowControl, s_trySequenceName);
                
                SetOutcome(m_tryFlowControl.Outcome);
                
            } catch(Exception exception) { 
                // The exception is stored before the Catch sequence runs, so catch items can read
                // Exception, ErrorMessage and InnerExceptionTypeId.
                m_exception = exception;
                
                // An exception thrown by the Catch sequence itself propagates from here, and the
                // original exception is not rethrown. A catch child left Ended by an earlier run is
                // cleared first, as the try child is.
                if (m_catchFlowControl.State == TmExecutableState.Ended) m_catchFlowControl.Clear();
                RunChildSerialFlowControl(m_catchFlowControl, s_catchSequenceName);
                
                // The outcome of the Catch sequence replaces the outcome of the Try sequence.
                SetOutcome(m_catchFlowControl.Outcome);
                
                // The bare throw keeps the original stack trace. Only a Catch sequence that set
                // IgnoreException to true stops the rethrow.
                if (m_ignoreException == false) throw;    
            }
        }

        protected override void Dispose(bool disposing) {

			// This function can be called multiple times, so (for re-entrancy) we'll use 
			// the interlocked function, which is a mutually exclusive function.

			if (Interlocked.Increment(ref m_tryCatchDisposeCount) != 1) return;

			if (disposing) {
                if (m_tryFlowControl != null) {
                    m_tryFlowControl.Dispose();
                    // The child is disposed before its events are unregistered, so this control
                    // can still receive events the child raises while it is being disposed.
                    UnregisterChildFlowControlEvents(m_tryFlowControl);
                    m_tryFlowControl = null;
                }
                if (m_catchFlowControl != null) {
                    m_catchFlowControl.Dispose();
                    UnregisterChildFlowControlEvents(m_catchFlowControl);
                    m_catchFlowControl = null;
                }
			}

			// Call the base class
			base.Dispose(disposing);        

        }

        #endregion
    }

	#endregion
}
