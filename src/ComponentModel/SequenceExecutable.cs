using System;
using System.ComponentModel;
using Agilent.TMFramework.Configuration;
using Agilent.TMFramework.ResultsManagement;

namespace Agilent.TMFramework.ComponentModel
{
	/// <summary>
	/// Base class for all TMFramework Executable Components that need
	/// to publish to the TMFramework results log (<see cref="Results"/>)
	/// </summary>
	public class SequenceExecutable : TmExecutable
	{

		#region Constructors
		/// <summary>
        /// Initializes a new instance of the <see cref="SequenceExecutable"/> class with a specified <see cref="IContainer"/>
		/// </summary>
		/// <param name="container">
        /// The <see cref="IContainer"/> to which this <see cref="SequenceExecutable"/> should be added.
		/// </param>
		public SequenceExecutable(IContainer container) : base (container) {}
		
		/// <summary>
        /// Initializes a new instance of the <see cref="SequenceExecutable"/> class with no specified container.
		/// </summary>
		public SequenceExecutable() {}
		#endregion


		/// <summary>
		/// Shared by every instance. PublishingLevel reads it on each publish, so a change to the
		/// policy switch applies from the next start or end record.
		/// </summary>
		private static ResultsLevelPolicySwitch s_resultsLevelPolicySwitch
            = new ResultsLevelPolicySwitch("Sequencing", "Publishing Level");

		protected ResultsRecordId CurrentRecordId
		{
		    get { return m_currentRecordId; }
		    set { m_currentRecordId = value; }
		}

		protected void PublishBeforeRun()
		{
		    try
		    {
                // The outcome is reset before the publishing-level check, so a run starts as
                // DidNotRun even when publishing is off.
                SetOutcome(Outcome.DidNotRun);

			    // With level None no start record is opened, and CurrentRecordId keeps its
			    // previous value.
			    if(PublishingLevel == ResultsLevel.None) return;

			    // The start record has to be open before the location value is added, so that the
			    // value goes into that record.
			    UserPublishBeforeRun();
		    		
			    Results.AddValue(Results.Names.Location,
				    Locator, StringFormats.Foreground);

			    Results.Publish();
		    }
		    catch (Exception err)
		    {
		        // The exception is rethrown only when HandleException returns true. Otherwise the
		        // publishing failure is swallowed and the run goes on.
		        if (HandleException(err))
		        {
		            throw;
		        }
		    }
		}

		protected virtual void UserPublishBeforeRun()
		{
			// The id is kept so that UserPublishResult closes this same sequence with its end
			// record.
			CurrentRecordId = Results.OpenStartSequenceRecord(ReportingName);

			if (AfterStartRecordOpen != null)
			    AfterStartRecordOpen(this, new EventArgs());
		}

		protected override void PublishResult()
		{
		    try
		    {
                if (PublishingLevel == ResultsLevel.None) return;

                UserPublishResult();

                Results.Publish();
		    }
		    catch (Exception err)
		    {
		        if (HandleException(err))
		        {
		            throw;
		        }
		    }
		}

		public event AfterStartRecordOpenEventHandler AfterStartRecordOpen;

		public delegate void AfterStartRecordOpenEventHandler(object sender, EventArgs e);

		protected virtual void UserPublishResult()
		{
			// Outcomes without a judgment, such as Done, Aborted, Stopped or DidNotRun, get an end
			// record with execution status only.
			if (HasResultsJudgment(Outcome))
			{
				Results.OpenEndSequenceRecord(
					CurrentRecordId,
					GetResultsExecutionStatus(Outcome),
					GetResultsJudgment(Outcome));
			}
			else
			{
				Results.OpenEndSequenceRecord(
					CurrentRecordId,
					GetResultsExecutionStatus(Outcome));
			}
		}

		public override void Run()
		{
		    // Publishing comes before base.Run, so the start record precedes anything the run
		    // itself publishes.
		    PublishBeforeRun();
		    
			base.Run();
		}

		public static bool HasResultsJudgment(Outcome outcome)
		{
		    switch (outcome)
		    {
				case Outcome.Pass:
				case Outcome.Fail:
				case Outcome.Inconclusive:
				case Outcome.ConditionallyPassed:
				case Outcome.ConditionallyFailed:
					return true;
		    }

		    return false;
		}

		public static ResultsExecutionStatus GetResultsExecutionStatus(Outcome outcome)
		{
		    switch (outcome)
		    {
				case Outcome.Aborted:
					return ResultsExecutionStatus.Aborted;

				case Outcome.Stopped:
					return ResultsExecutionStatus.Stopped;

				case Outcome.Done:
				case Outcome.Pass:
				case Outcome.Fail:
				case Outcome.ConditionallyPassed:
				case Outcome.ConditionallyFailed:
				case Outcome.Inconclusive:
					return ResultsExecutionStatus.Normal;

				// Any outcome not listed, including DidNotRun, is reported as Aborted.
				default:
					return ResultsExecutionStatus.Aborted;
		    }
		}

		public static ResultsJudgment GetResultsJudgment(Outcome outcome)
		{
		    switch (outcome)
		    {
				case Outcome.Pass:
				case Outcome.ConditionallyPassed:
					return ResultsJudgment.Passed;

				case Outcome.Fail:
				case Outcome.ConditionallyFailed:
					return ResultsJudgment.Failed;

				// Inconclusive counts as having a judgment in HasResultsJudgment, but it maps to
				// None here.
				default:
					return ResultsJudgment.None;
		    }
		}

		public override void ClearOutcome()
		{
		    // The base outcome is cleared first, and subclasses clear their own afterwards.
		    base.ClearOutcome();
		    UserClearOutcome();
		}

		protected virtual void UserClearOutcome()
		{
		}

		/*
		 * Synchronized operation support. 
		 */
		private StepKind m_stepRequest = StepKind.None;
		private ResultsRecordId m_currentRecordId;

		public StepKind StepRequested
		{
		    get { return m_stepRequest; }
		    set { m_stepRequest = value; }
		}

        protected override void Dispose(bool disposing)
        {
            // This loop is needed because any exception thrown in a TmComponent's 
            // dispose method will at best un-dispose the component (this is my guess, 
            // but it's been empirically verified) and worst crash the process (bad 
            // thing).  
            for (int i = 0; i < 2; i++)
            {
                // Exceptions from base.Dispose never leave this method. After a failure the state
                // is forced to Ended and disposal is tried once more. A second failure ends the
                // loop without rethrowing.
                try
                {
                    base.Dispose(disposing);
                }
                catch (Exception e)
                {
                    string msg = "Exception disposing " + ReportingName;
                    while (e != null)
                    {
                        msg += "\r\n  " + e.Message;
                        e = e.InnerException;
                    }

                    try
                    {
                        // Failures while forcing Ended are caught as well, so the retry still
                        // happens.
                        TransitionTo(TmExecutableState.Ended);
                    }
                    catch (Exception e2)
                    {
                        while (e2 != null)
                        {
                            msg += "\r\n  " + e2.Message;
                            e2 = e2.InnerException;
                        }
                    }

                    continue;
                }
                break;
            }
        }

	    protected static ResultsLevel PublishingLevel
	    {
		    // The value is static, so it is the same policy level for every executable.
		    get { return s_resultsLevelPolicySwitch.Level; }
	    }
	}
}
