/*
 * The tests cover a serial flow: it runs items in order, folds their outcomes, writes results log
 * records, and handles selection, its item lists, child state events and the Clear, cleanup and
 * dispose lifecycle.
 */
using System.Collections.Generic;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Exceptions;
using Agilent.TMFramework.Sequencing;
using Xunit;

namespace Sequencing.Tests
{
	public class SerialFlowTests
	{
		[Fact]
		public void SerialRunRunsEveryItemInOrderAndFoldsAFail()
		{
			TestExecutable a = Make.Exe("A"), b = Make.Exe("B", Outcome.Fail), c = Make.Exe("C");
			SerialFlowControl flow = Make.Flow("Flow", a, b, c);
			string running = null;
			// B's body reads the current item while it runs, which shows that CurrentSequenceItem
			// is the item that is running now.
			b.Body = () => running = flow.CurrentSequenceItem.ReportingName;

			flow.Run();

			// One Fail among passing items makes the flow fail; the AllPass flow below shows that
			// all passes give Pass.
			Assert.Equal(Outcome.Fail, flow.Outcome);
			Assert.Equal(new[] { 1, 1, 1 }, new[] { a.Runs, b.Runs, c.Runs });
			Assert.Equal("B", running);
			Assert.Equal("Flow.Run()", flow.ToString());
			// The static summary with null arguments matches the flow's ToString.
			Assert.Equal("Flow.Run()", SerialFlowControl.CallSummary("Flow", null));

			SerialFlowControl allPass = Make.Flow("AllPass", Make.Exe("D"), Make.Exe("E"));
			allPass.Run();
			Assert.Equal(Outcome.Pass, allPass.Outcome);
		}

		[Fact]
		public void ResultsLogHoldsStartAndEndRecordsOfTheFlowAndEachItem()
		{
			SerialFlowControl flow = Make.Flow("Flow", Make.Exe("A"), Make.Exe("B", Outcome.Fail), Make.Exe("C"));
			// The flow reports its own Locator, while each TestItem's Locator is its name, hence
			// Location='B'.
			flow.Locator = "Root";
			using (LogListener log = new LogListener())
			{
				flow.Run();

				Assert.Contains("Location='Root'", log.StartOf("Flow"));
				Assert.Contains("Location='B'", log.StartOf("B"));
				Assert.Equal("Normal Passed", log.EndOf("A"));
				Assert.Equal("Normal Failed", log.EndOf("B"));
				Assert.Equal("Normal Passed", log.EndOf("C"));
				Assert.Equal("Normal Failed", log.EndOf("Flow"));
				// The items publish inside the flow's records.
				Assert.Equal(8, log.Lines.Count);
				Assert.Equal(log.StartOf("Flow"), log.Lines[0]);
				Assert.Contains(" End [", log.Lines[7]);

				// An inconclusive run completed normally.
				Make.Flow("Unsure", Make.Exe("U", Outcome.Inconclusive)).Run();
				// An Inconclusive outcome still gives the status Normal.
				Assert.StartsWith("Normal", log.EndOf("U"));
			}
		}

		[Fact]
		public void UnselectedItemsAreSkippedAndSelectionTouchesOnlyTheNamedList()
		{
			TestExecutable a = Make.Exe("A"), b = Make.Exe("B", Outcome.Fail), c = Make.Exe("C");
			SerialFlowControl flow = Make.Flow("Flow", a, b, c);
			((SequenceItemCollection)flow.Sequences["Items"])[1].Selected = false;

			flow.Run();

			// B was the only failing item, so skipping it lets the flow pass.
			Assert.Equal(new[] { 1, 0, 1 }, new[] { a.Runs, b.Runs, c.Runs });
			Assert.Equal(Outcome.Pass, flow.Outcome);

			TryCatchFlowControl tryCatch = new TryCatchFlowControl();
			Make.AddItems(tryCatch, "TryItems", Make.Exe("T"));
			Make.AddItems(tryCatch, "CatchItems", Make.Exe("K"));
			SequenceItem tryItem = ((SequenceItemCollection)tryCatch.Sequences["TryItems"])[0];
			SequenceItem catchItem = ((SequenceItemCollection)tryCatch.Sequences["CatchItems"])[0];
			// Given a list name, UnselectAll changes only that list; with no name it changes every
			// list, and SelectAll works the same way.
			tryCatch.UnselectAll("TryItems");
			Assert.False(tryItem.Selected);
			Assert.True(catchItem.Selected);
			tryCatch.UnselectAll();
			tryCatch.SelectAll("CatchItems");
			Assert.False(tryItem.Selected);
			Assert.True(catchItem.Selected);
			tryCatch.SelectAll();
			Assert.True(tryItem.Selected);
		}

		[Fact]
		public void ItemListsAndChildStateChangedEvents()
		{
			TestExecutable a = Make.Exe("A"), b = Make.Exe("B"), c = Make.Exe("C");
			SerialFlowControl nested = Make.Flow("Nested", b);
			SerialFlowControl flow = Make.Flow("Flow", a, nested);
			List<string> events = new List<string>();
			// A null Child is written as an empty name.
			flow.ChildStateChanged += (sender, e) => events.Add((e.Child == null ? "" : e.Child.ReportingName) + " " + e.State);
			string listName = null;
			a.Body = () => listName = flow.CurrentSequenceName;
			// The item for the unknown list and the null item are not expected to be in Items,
			// which keeps its two items.
			flow.AddSequenceItem("NoSuchList", new TestItem("X", Make.Exe("X")));
			flow.AddSequenceItem("Items", null);

			flow.Run();

			Assert.Equal("Items", listName);
			Assert.Equal(2, ((SequenceItemCollection)flow.Sequences["Items"]).Count);
			Assert.Contains("A Running", events);
			Assert.Contains("A Ended", events);
			Assert.Contains("B Running", events);
			Assert.Contains("B Ended", events);
			// Events from B, an item of the nested flow, also reach the outer flow's handler.
			Assert.Contains("Nested Ended", events);

			SequenceItemCollection old = (SequenceItemCollection)flow.Sequences["Items"];
			SequenceItem oldItem = old[0];
			flow.ReplaceSequenceItemList("Items", new SequenceItemCollection(new SequenceItem[] { new TestItem("C", c) }));
			// Replacing the list empties the old collection and unhooks its items, so running an
			// old item directly raises no event on the flow.
			Assert.Empty(old);
			events.Clear();
			oldItem.Run();
			Assert.Empty(events);
			// Storing the same list again keeps its items, with their events hooked once.
			flow.ReplaceSequenceItemList("Items", (SequenceItemCollection)flow.Sequences["Items"]);

			flow.Run();
			Assert.Equal(1, c.Runs);
			// a ran twice: once in the first flow run and once through oldItem.Run().
			Assert.Equal(2, a.Runs);
			// A single "C Ended" event shows that storing the same list again did not hook C's
			// events twice.
			Assert.Single(events, "C Ended");
		}

		[Fact]
		public void ClearCleanupAndDisposeFollowTheItemLifecycle()
		{
			TestExecutable a = Make.Exe("A"), b = Make.Exe("B", Outcome.Fail);
			SerialFlowControl flow = Make.Flow("Flow", a, b);
			TestExecutable.Order.Clear();
			flow.Run();
			// With the default setting, each item's cleanup runs right after that item.
			Assert.Equal(new[] { "A", "cleanup A", "B", "cleanup B" }, TestExecutable.Order);

			flow.ClearOutcome();
			Assert.Equal(Outcome.None, a.Outcome);
			Assert.Equal(Outcome.None, b.Outcome);

			// Clear returns the flow to Idle with no outcome, and the flow can then run again.
			flow.Clear();
			Assert.Equal(TmExecutableState.Idle, flow.State);
			Assert.Equal(Outcome.None, flow.Outcome);
			flow.Run();
			Assert.Equal(2, a.Runs);

			SerialFlowControl delayed = Make.Flow("Delayed", Make.Exe("C"), Make.Exe("D"));
			foreach (SequenceItem item in (SequenceItemCollection)delayed.Sequences["Items"])
				item.AutoCleanup = false;
			delayed.AutoCleanup = true;
			TestExecutable.Order.Clear();
			delayed.Run();
			// With item cleanup turned off and the flow's AutoCleanup on, cleanups run after all
			// items and in reverse order.
			Assert.Equal(new[] { "C", "D", "cleanup D", "cleanup C" }, TestExecutable.Order);

			int disposed = 0;
			a.Disposed += (sender, e) => disposed++;
			b.Disposed += (sender, e) => disposed++;
			SequenceItem first = ((SequenceItemCollection)flow.Sequences["Items"])[0];
			flow.Dispose();
			flow.Dispose();
			// Disposing the flow twice disposes each child only once, and its items then refuse to
			// run.
			Assert.Equal(2, disposed);
			Assert.Throws<ObjectDisposedException>(() => first.Run());
		}
	}
}
