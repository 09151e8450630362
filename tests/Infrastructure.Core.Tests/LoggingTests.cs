/*
 * Checks that failures and call timings reach both log outputs. A failing SQL statement and a
 * prepared exception must show up in the console text captured by Logs.CaptureConsole and in the
 * events file read by Logs.ExceptionlessEvents. A LoggingProxy over an interface must log each
 * call's time while passing results, out values and exceptions through unchanged. The events file
 * is read whole, so assertions look for fragments.
 */
using System;
using System.Data.SqlClient;
using Infrastructure.Core.Database;
using Infrastructure.Core.Logging;
using Infrastructure.Core.Logging.Insights;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void ARefusedStatementReachesTheConsoleAndTheExceptionlessStandIn()
        {
            var provider = StandIn.NewProvider();

            var output = Logs.CaptureConsole(() => Assert.Throws<SqlException>(() => provider.Execute("update dbo.NoTable set A = 1")));

            // The console line has the shape [time with milliseconds][Error][SqlException] -
            // message, and the message carries the server's text naming the missing table.
            Assert.Matches(@"\[\d\d:\d\d:\d\d\.\d{3}\]\[Error\]\[SqlException\] - .*NoTable", output);
            Assert.Contains("Error|SqlException|", Logs.ExceptionlessEvents());
            // The failed SQL goes with the event as a SqlCommand=text pair.
            Assert.Contains("SqlCommand=update dbo.NoTable set A = 1", Logs.ExceptionlessEvents());
        }

        [Fact]
        public void APreparedExceptionIsSentWithItsObjects()
        {
            var output = Logs.CaptureConsole(() =>
                Tracker.PrepareException(new InvalidOperationException("prepared failure")).AddObject("Order", 42).Submit());

            Assert.Contains("[Error][InvalidOperationException] - prepared failure", output);
            Assert.Contains("Error|InvalidOperationException|prepared failure|Order=42", Logs.ExceptionlessEvents());
        }

        public interface ICalculator
        {
            int Add(int a, int b);
            bool TryHalf(int value, out int half);
            void Fail();
        }

        private class Calculator : ICalculator
        {
            public int Add(int a, int b) { return a + b; }
            public bool TryHalf(int value, out int half) { half = value / 2; return value % 2 == 0; }
            public void Fail() { throw new ArgumentException("bad input"); }
        }

        [Fact]
        public void LoggingProxyTimesCallsAndPassesOnTheirExceptions()
        {
            var calculator = LoggingProxy<ICalculator>.Create(new Calculator());

            var output = Logs.CaptureConsole(() => Assert.Equal(5, calculator.Add(2, 3)));

            // The line names the nested interface with '+', then the method, each argument as
            // name=>value, and the elapsed time after '->'.
            Assert.Matches(@"\[Info\]\[ExecutionTime\] - \(.+\) Infrastructure\.Core\.Tests\.LoggingTests\+ICalculator\.Add  a=>2 b=>3 -> \d+(\.\d+)?", output);
            int half;
            Assert.True(calculator.TryHalf(8, out half));
            Assert.Equal(4, half);
            // The original exception type and message come through, not a wrapper.
            Assert.Equal("bad input", Assert.Throws<ArgumentException>(() => calculator.Fail()).Message);
        }
    }
}
