using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Sequencing;
using Xunit;

// The results log and the policies are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sequencing.Tests
{
	/// <summary> A test executable that ends with Result, after running Body. </summary>
	class TestExecutable : SequenceExecutable
	{
		public Outcome Result = Outcome.Pass;
		public Action Body;
		public int Runs;
		public int Cleanups;
		public static List<string> Order = new List<string>();

		protected override void UserRun()
		{
			Runs++;
			Order.Add(ReportingName);
			if (Body != null) Body();
			SetOutcome(Result);
		}

		protected override void UserCleanup()
		{
			Cleanups++;
			Order.Add("cleanup " + ReportingName);
		}
	}

	/// <summary> A caller's item: it makes its run object at assembly. </summary>
	class TestItem : SequenceItem
	{
		private readonly object m_runObject;

		public TestItem(string name, object runObject)
		{
			ReportingName = name;
			Locator = name;
			m_runObject = runObject;
		}

		protected override bool UserAssemble()
		{
			SetRunObject(m_runObject);
			return true;
		}
	}

	/// <summary> Reads the results log while it is alive. </summary>
	class LogListener : TraceListener
	{
		public readonly List<string> Lines = new List<string>();

		public LogListener() { Trace.Listeners.Add(this); }

		public override void Write(string message) { }

		public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }

		/// <summary> The start record of the sequence with that name, or null. </summary>
		public string StartOf(string name)
		{
			return Lines.Find(l => l.Contains(" Start '" + name + "'"));
		}

		/// <summary> "Status Judgment" of the end record of the sequence with that name. </summary>
		public string EndOf(string name)
		{
			string id = Regex.Match(StartOf(name), @"^\[(\d+)\]").Groups[1].Value;
			string marker = " End [" + id + "] ";
			string end = Lines.Find(l => l.Contains(marker));
			return end.Substring(end.IndexOf(marker) + marker.Length);
		}

		protected override void Dispose(bool disposing)
		{
			Trace.Listeners.Remove(this);
			base.Dispose(disposing);
		}
	}

	/// <summary> Runs an executable on a thread of its own, as a caller that commands it would. </summary>
	class Runner
	{
		private readonly Thread m_thread;
		public Exception Error;

		public Runner(ITmExecutable executable)
		{
			m_thread = new Thread(() => { try { executable.Run(); } catch (Exception e) { Error = e; } });
			m_thread.Start();
		}

		public void Join()
		{
			Assert.True(m_thread.Join(TimeSpan.FromSeconds(10)), "the run did not end");
		}
	}

	/// <summary> A gate for a test executable's body: it says when it is entered and waits to be let through. </summary>
	class Gate
	{
		private readonly SemaphoreSlim m_entered = new SemaphoreSlim(0);
		private readonly SemaphoreSlim m_release = new SemaphoreSlim(0);

		public void Pass()
		{
			m_entered.Release();
			m_release.Wait(TimeSpan.FromSeconds(10));
		}

		public void WaitEntered() { Assert.True(m_entered.Wait(TimeSpan.FromSeconds(10)), "the gate was not reached"); }

		public void Open() { m_release.Release(); }
	}

	static class Make
	{
		public static TestExecutable Exe(string name, Outcome result = Outcome.Pass, Action body = null)
		{
			TestExecutable exe = new TestExecutable();
			exe.ReportingName = name;
			exe.Result = result;
			exe.Body = body;
			return exe;
		}

		/// <summary> A serial flow whose items run the given objects, each named as its object. </summary>
		public static SerialFlowControl Flow(string name, params ITmComponent[] runObjects)
		{
			SerialFlowControl flow = new SerialFlowControl();
			flow.ReportingName = name;
			AddItems(flow, "Items", runObjects);
			return flow;
		}

		public static void AddItems(FlowControl flow, string listName, params ITmComponent[] runObjects)
		{
			foreach (ITmComponent runObject in runObjects)
				flow.AddSequenceItem(listName, new TestItem(runObject.ReportingName, runObject));
		}

		/// <summary> Waits, at most ten seconds, until the condition holds. </summary>
		public static void Until(Func<bool> condition)
		{
			Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)), "timed out");
		}
	}
}
