/*
 * The tests run a flow on a background Runner thread and hold one executable's body at a Gate, so
 * each pause, stop, abort or step command arrives while a known item is still running. Nested
 * flows and try-catch flows are placed between the root and the gated item to show that a command
 * reaches through them and takes effect before the next item starts.
 */
using System;
using System.Collections.Generic;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Exceptions;
using Agilent.TMFramework.Sequencing;
using Xunit;

namespace Sequencing.Tests
{
	public class ControlTests
	{
		/// <summary> A flow that records the kind of each pause that completes. </summary>
		class RecordingFlow : SerialFlowControl
		{
			/// <summary>
			/// Holds the kind of each completed pause, in order; the breakpoint test expects
			/// exactly one entry before any stepping.
			/// </summary>
			public readonly List<PausePointKind> Pauses = new List<PausePointKind>();

			protected override void PauseCompleted(object sender, PauseCompleteEventArgs e)
			{
				Pauses.Add(e.CompletedRequest);
				base.PauseCompleted(sender, e);
			}
		}

		/// <summary>
		/// Fills only the try list and leaves the catch list empty, so the tests can check that
		/// commands also reach items inside a try-catch.
		/// </summary>
		private static TryCatchFlowControl TryCatch(params ITmComponent[] tryRunObjects)
		{
			TryCatchFlowControl tryCatch = new TryCatchFlowControl();
			tryCatch.ReportingName = "Guard";
			Make.AddItems(tryCatch, "TryItems", tryRunObjects);
			return tryCatch;
		}

		[Fact]
		public void PauseHoldsANestedFlowOrATryCatchUntilResume()
		{
			Gate first = new Gate(), second = new Gate();
			TestExecutable a = Make.Exe("A"), b = Make.Exe("B");
			SerialFlowControl root = Make.Flow("Root",
				Make.Flow("Nested", Make.Exe("G1", Outcome.Pass, first.Pass), a),
				TryCatch(Make.Exe("G2", Outcome.Pass, second.Pass)), b);
			Runner runner = new Runner(root);

			// There are two rounds: the first gate sits in the nested flow with a after it, and
			// the second sits in the try-catch with b after it.
			foreach (var step in new[] { new { Gate = first, Next = a }, new { Gate = second, Next = b } })
			{
				step.Gate.WaitEntered();
				// The gated item has not finished, so the test expects Pausing rather than Paused;
				// the second Pause call is expected to change nothing.
				root.Pause();
				Assert.Equal(TmExecutableState.Pausing, root.State);
				root.Pause();
				step.Gate.Open();
				// The flow only reaches Paused once the gated item is let through and ends, and
				// the next item has not yet started.
				Make.Until(() => root.State == TmExecutableState.Paused);
				Assert.Equal(0, step.Next.Runs);
				// The test expects Run and Clear to be refused while the flow is paused.
				Assert.Throws<InvalidOperationException>(() => root.Run());
				Assert.Throws<InvalidOperationException>(() => root.Clear());
				root.Resume();
			}

			runner.Join();
			Assert.Null(runner.Error);
			Assert.Equal(Outcome.Pass, root.Outcome);
		}

		[Fact]
		public void StopEndsTheRunAfterTheCurrentItem()
		{
			Gate gate = new Gate();
			TestExecutable a = Make.Exe("A"), b = Make.Exe("B");
			SerialFlowControl root = Make.Flow("Root", Make.Flow("Nested", Make.Exe("G", Outcome.Pass, gate.Pass), a), b);
			using (LogListener log = new LogListener())
			{
				Runner runner = new Runner(root);
				gate.WaitEntered();
				// Stop arrives while G is still running, so G completes, and then neither a in the
				// nested flow nor b in the root runs.
				root.Stop();
				gate.Open();
				runner.Join();

				Assert.Null(runner.Error);
				Assert.Equal(Outcome.Stopped, root.Outcome);
				Assert.Equal(0, a.Runs + b.Runs);
				Assert.Equal("Stopped None", log.EndOf("Root"));
			}
		}

		[Fact]
		public void AbortEndsTheRunAtTheNextPausePointAndRethrows()
		{
			Gate gate = new Gate();
			TestExecutable a = Make.Exe("A"), b = Make.Exe("B");
			SerialFlowControl root = Make.Flow("Root", TryCatch(Make.Exe("G", Outcome.Pass, gate.Pass), a), b);
			Runner runner = new Runner(root);
			gate.WaitEntered();
			// Unlike Stop, Abort makes Run throw an AbortedException, which the Runner stores in
			// Error.
			root.Abort();
			gate.Open();
			runner.Join();

			Assert.IsType<AbortedException>(runner.Error);
			Assert.Equal(Outcome.Aborted, root.Outcome);
			Assert.Equal(0, a.Runs + b.Runs);
		}

		[Fact]
		public void BreakpointPausesBeforeItsItemAndEachStepRunsOneItem()
		{
			TestExecutable[] exes = { Make.Exe("A"), Make.Exe("B"), Make.Exe("C"), Make.Exe("D") };
			RecordingFlow root = new RecordingFlow();
			Make.AddItems(root, "Items", exes);
			((SequenceItemCollection)root.Sequences["Items"])[1].BreakEnabled = true;
			Func<int> runs = () => exes[0].Runs + exes[1].Runs + exes[2].Runs + exes[3].Runs;

			Runner runner = new Runner(root);
			Make.Until(() => root.State == TmExecutableState.Paused);
			Assert.Equal(1, runs());
			Assert.Equal(new[] { PausePointKind.BreakpointPausePoint }, root.Pauses);
			// Each Step Into with Resume runs exactly one item and pauses again, so B brings
			// runs() to 2 and C brings it to 3.
			for (int i = 2; i <= 3; i++)
			{
				root.StepRequested = StepKind.Into;
				root.Resume();
				Make.Until(() => root.State == TmExecutableState.Paused && runs() == i);
			}
			root.Resume();
			runner.Join();
			Assert.Equal(4, runs());

			// With StepKind.OutOf set, the second run is expected to finish without any Resume, so
			// all four items run again and 4 + 4 = 8.
			root.StepRequested = StepKind.OutOf;
			runner = new Runner(root);
			runner.Join();
			Assert.Equal(8, runs());
			Assert.Equal(Outcome.Pass, root.Outcome);
		}

		[Fact]
		public void CommandsDoNothingWhenNotRunning()
		{
			SerialFlowControl flow = Make.Flow("Flow", Make.Exe("A"));
			// The test expects these commands to have no effect before a run: the state stays
			// Created and a later Run still passes.
			flow.Pause();
			flow.Stop();
			flow.Abort();
			flow.Resume();
			Assert.Equal(TmExecutableState.Created, flow.State);

			flow.Run();
			Assert.Equal(Outcome.Pass, flow.Outcome);
		}
	}
}
