using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Agilent.TMFramework.ResultsManagement
{
	/// <summary>
	/// The results log, shared by the process. Each record is opened, given values and published
	/// as one line through <see cref="Trace"/>, so any TraceListener reads the log.
	/// </summary>
	public static class Results
	{
		/// <summary> The names of the values the framework adds. </summary>
		public static class Names
		{
			/// <summary> The locator of a sequence. </summary>
			public const string Location = "Location";
		}

		private static int s_lastRecordId = 0;

		// Each thread builds its own open record, so runs on several threads do not mix records.
		[ThreadStatic]
		private static StringBuilder s_openRecord;

		private static ResultsRecordId OpenRecord()
		{
			ResultsRecordId id = new ResultsRecordId(Interlocked.Increment(ref s_lastRecordId));
			s_openRecord = new StringBuilder();
			s_openRecord.AppendFormat("[{0}]", id.Value);
			return id;
		}

		/// <summary> Opens the start record of a sequence and returns its id. </summary>
		public static ResultsRecordId OpenStartSequenceRecord(string name)
		{
			ResultsRecordId id = OpenRecord();
			s_openRecord.AppendFormat(" Start '{0}'", name);
			return id;
		}

		/// <summary> Opens the end record of the sequence whose start record is start. </summary>
		public static void OpenEndSequenceRecord(ResultsRecordId start, ResultsExecutionStatus status)
		{
			OpenEndSequenceRecord(start, status, ResultsJudgment.None);
		}

		/// <summary> Opens the end record, with a judgment, of the sequence whose start record is start. </summary>
		public static void OpenEndSequenceRecord(ResultsRecordId start, ResultsExecutionStatus status, ResultsJudgment judgment)
		{
			OpenRecord();
			s_openRecord.AppendFormat(" End [{0}] {1} {2}", start.Value, status, judgment);
		}

		/// <summary> Adds a value to the open record. </summary>
		public static void AddValue(string name, object value, StringFormats format)
		{
			s_openRecord.AppendFormat(" {0}='{1}'", name, value);
		}

		/// <summary> Writes the open record to the log and closes it. </summary>
		public static void Publish()
		{
			Trace.WriteLine(s_openRecord.ToString());
			s_openRecord = null;
		}
	}
}
