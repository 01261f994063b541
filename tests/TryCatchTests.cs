/*
 * A single try-catch flow is run three times: its try item throws and the catch list does not
 * ignore it, then it throws and the catch list ignores it, then it does not throw.
 */
using System;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Sequencing;
using Xunit;

namespace Sequencing.Tests
{
	public class TryCatchTests
	{
		[Fact]
		public void ThrowingTryItemRunsTheCatchListWhichMayIgnoreTheException()
		{
			TryCatchFlowControl tryCatch = new TryCatchFlowControl();
			tryCatch.ReportingName = "Guard";
			tryCatch.Locator = "Root.Guard";
			TestExecutable thrower = Make.Exe("Thrower", Outcome.Pass, () => { throw new InvalidOperationException("no device"); });
			bool ignore = false;
			string message = null, typeId = null;
			TestExecutable handler = Make.Exe("Handler", Outcome.Pass, () =>
			{
				message = tryCatch.ErrorMessage;
				typeId = tryCatch.InnerExceptionTypeId;
				tryCatch.IgnoreException = ignore;
			});
			Make.AddItems(tryCatch, "TryItems", thrower);
			Make.AddItems(tryCatch, "CatchItems", handler);

			using (LogListener log = new LogListener())
			{
				// The catch list ran but left the exception standing, so Run throws
				// ArgumentException rather than the try item's InvalidOperationException.
				Assert.Throws<ArgumentException>(() => tryCatch.Run());
				Assert.Contains("Location='Root.Guard.TryItems'", log.StartOf("TryItems"));
				Assert.Contains("Location='Root.Guard.CatchItems'", log.StartOf("CatchItems"));
			}
			Assert.Equal(1, handler.Runs);
			// The message has three parts joined by "\r\n  ", and the last part is the inner
			// exception's text.
			Assert.Equal(3, message.Split("\r\n  ").Length);
			Assert.EndsWith("\r\n  no device", message);
			Assert.Equal("System.InvalidOperationException", typeId);
			Assert.NotNull(tryCatch.Exception);

			tryCatch.Clear();
			ignore = true;
			handler.Result = Outcome.Fail;
			// With the exception ignored, Run returns normally and the handler's Fail becomes the
			// flow's outcome.
			tryCatch.Run();
			Assert.Equal(2, thrower.Runs);
			Assert.Equal(Outcome.Fail, tryCatch.Outcome);

			tryCatch.Clear();
			thrower.Body = null;
			tryCatch.Run();
			// With no throw, the catch list does not run: the handler's count stays 2, and
			// ErrorMessage is empty.
			Assert.Equal(2, handler.Runs);
			Assert.Equal(Outcome.Pass, tryCatch.Outcome);
			Assert.Equal(String.Empty, tryCatch.ErrorMessage);
		}
	}
}
