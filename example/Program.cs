using System;
using System.Diagnostics;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Sequencing;

namespace Example
{
	/// <summary> A test executable of the example's own: it runs its body and ends with its result. </summary>
	class Check : SequenceExecutable
	{
		private readonly Outcome m_result;
		private readonly Action m_body;

		public Check(string name, Outcome result, Action body = null)
		{
			ReportingName = name;
			m_result = result;
			m_body = body;
		}

		protected override void UserRun()
		{
			if (m_body != null) m_body();
			SetOutcome(m_result);
		}
	}

	/// <summary> An item of the example's own: it makes its run object at assembly. </summary>
	class Item : SequenceItem
	{
		private readonly ITmComponent m_runObject;

		public Item(ITmComponent runObject)
		{
			ReportingName = runObject.ReportingName;
			Locator = runObject.ReportingName;
			m_runObject = runObject;
		}

		protected override bool UserAssemble()
		{
			SetRunObject(m_runObject);
			return true;
		}
	}

	static class Program
	{
		static void Main()
		{
			// The results log is written through Trace.
			Trace.Listeners.Add(new ConsoleTraceListener());

			// A try item that throws, and a catch item that handles the error.
			TryCatchFlowControl guarded = new TryCatchFlowControl();
			guarded.ReportingName = "Guarded";
			guarded.AddSequenceItem("TryItems", new Item(new Check("Connect", Outcome.Pass,
				() => { throw new InvalidOperationException("no instrument"); })));
			guarded.AddSequenceItem("CatchItems", new Item(new Check("Recover", Outcome.Pass,
				() => { Console.WriteLine("caught: " + guarded.InnerExceptionTypeId); guarded.IgnoreException = true; })));

			SerialFlowControl root = new SerialFlowControl();
			root.ReportingName = "Bench";
			root.Locator = "Bench";
			// From Policies.xml beside the library: stop once two items in the tree have failed.
			root.RunPolicy = "StopAfterTwoFailures";
			root.AddSequenceItem("Items", new Item(new Check("Power", Outcome.Pass)));
			root.AddSequenceItem("Items", new Item(new Check("Voltage", Outcome.Fail)));
			root.AddSequenceItem("Items", new Item(guarded));
			Sequence sequence = new Sequence(root);

			root.Run();

			foreach (SequenceItem item in (SequenceItemCollection)root.Sequences["Items"])
				Console.WriteLine(item.ReportingName + ": " + item.Outcome);
			Console.WriteLine(root + " " + root.Outcome + ", failing items: " + sequence.FailingItems);
		}
	}
}
