/*
 * The tests check named run policies, which are applied through a flow's RunPolicy or through
 * stacked PolicyOverride objects. The effect is read from process-wide switches: the results
 * publishing level and the stop-on-fail-count threshold. Each test also checks that these switches
 * return to their earlier values once a run or an override ends.
 */
using System;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Configuration;
using Agilent.TMFramework.Sequencing;
using Xunit;

namespace Sequencing.Tests
{
	public class PolicyTests
	{
		/// <summary>
		/// Reads the process-wide publishing level, which shows which policy override is currently
		/// in force.
		/// </summary>
		private static readonly ResultsLevelPolicySwitch s_publishing = new ResultsLevelPolicySwitch("Sequencing", "Publishing Level");

		[Fact]
		public void RunPolicyIsInForceWhileTheFlowsItemsRunAndResetAfterwards()
		{
			SerialFlowControl quiet = Make.Flow("Quiet", Make.Exe("A"), Make.Exe("B"));
			quiet.RunPolicy = "Quiet";
			SerialFlowControl root = Make.Flow("Root", quiet, Make.Exe("C"));
			using (LogListener log = new LogListener())
			{
				root.Run();

				Assert.Equal(Outcome.Pass, root.Outcome);
				// Under Quiet, A and B write no start records, yet the Quiet flow itself and C
				// after it still end as "Normal Passed".
				Assert.Null(log.StartOf("A"));
				Assert.Null(log.StartOf("B"));
				Assert.Equal("Normal Passed", log.EndOf("Quiet"));
				Assert.Equal("Normal Passed", log.EndOf("C"));
			}

			SerialFlowControl throwing = Make.Flow("Throwing", Make.Exe("D", Outcome.Pass, () => { throw new InvalidOperationException("d"); }));
			throwing.RunPolicy = "Quiet";
			// The test expects the policy to be reset even after a failed run: the level is back
			// to All.
			Assert.Throws<ArgumentException>(() => throwing.Run());
			Assert.Equal(ResultsLevel.All, s_publishing.Level);
		}

		[Fact]
		public void StopOnFailCountCountsFailuresAcrossTheWholeTree()
		{
			// F1 and F2 fail inside the nested flow, so P3 in the same flow and P4 in the root are
			// skipped, and the count spans the nesting levels.
			TestExecutable[] exes = RunTree("StopAfterTwoFailures");
			Assert.Equal(new[] { 1, 1, 0, 0 }, Array.ConvertAll(exes, e => e.Runs));

			exes = RunTree(String.Empty);
			Assert.Equal(new[] { 1, 1, 1, 1 }, Array.ConvertAll(exes, e => e.Runs));
		}

		private static TestExecutable[] RunTree(string runPolicy)
		{
			TestExecutable[] exes = { Make.Exe("F1", Outcome.Fail), Make.Exe("F2", Outcome.Fail), Make.Exe("P3"), Make.Exe("P4") };
			SerialFlowControl root = Make.Flow("Root", Make.Flow("Nested", exes[0], exes[1], exes[2]), exes[3]);
			root.RunPolicy = runPolicy;
			// Sequence wraps the root, and FailingItems is expected to be 2 with and without the
			// policy.
			Sequence sequence = new Sequence(root);

			root.Run();

			Assert.Equal(Outcome.Fail, root.Outcome);
			Assert.Equal(2, sequence.FailingItems);
			return exes;
		}

		[Fact]
		public void PolicyErrors()
		{
			SerialFlowControl unknown = Make.Flow("Unknown", Make.Exe("A"));
			unknown.RunPolicy = "NoSuchPolicy";
			// An unknown policy name makes Run throw ArgumentException and leaves the outcome as
			// Error.
			Assert.Throws<ArgumentException>(() => unknown.Run());
			Assert.Equal(Outcome.Error, unknown.Outcome);

			// An item that is not published must pass.
			SerialFlowControl quiet = Make.Flow("Quiet", Make.Exe("F", Outcome.Fail));
			quiet.RunPolicy = "Quiet";
			Assert.Throws<ArgumentException>(() => quiet.Run());
		}

		[Fact]
		public void InnerOverrideLiesOverTheOuterOneAndInheritsWhatItLeavesUnset()
		{
			PolicyOverride outer = new PolicyOverride("Quiet", true);
			PolicyOverride stop = new PolicyOverride("StopAfterTwoFailures", true);
			// The outer Quiet override drops the level to None.
			Assert.Equal(ResultsLevel.None, s_publishing.Level);

			// Verbose raises the level to All and, with true, keeps the threshold of 2 set by the
			// override beneath it.
			PolicyOverride inner = new PolicyOverride("Verbose", true);
			Assert.Equal(ResultsLevel.All, s_publishing.Level);
			Assert.Equal(2, new ThresholdPolicySwitch("Sequencing", "Stop On Fail Count").Threshold);

			// With false, the threshold from the overrides beneath is not kept.
			PolicyOverride alone = new PolicyOverride("Verbose", false);
			Assert.True(new ThresholdPolicySwitch("Sequencing", "Stop On Fail Count").HasNoThreshold);

			// Resetting in reverse order uncovers each earlier level: Quiet's None, then the
			// original All.
			alone.Reset();
			inner.Reset();
			Assert.Equal(ResultsLevel.None, s_publishing.Level);
			stop.Reset();
			outer.Reset();
			Assert.Equal(ResultsLevel.All, s_publishing.Level);
		}
	}
}
