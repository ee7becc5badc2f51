/*
 * Checks that a Tracing warning carrying an exception reaches the System.Diagnostics trace
 * listeners as a single message with the warning text, the exception's message and its type. The
 * capturing listener is in the global Trace.Listeners collection only for the call and is removed
 * in finally, so no other test's trace output lands in it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests.CommonTypes
{
    public class TracingTests
    {
        private class LogListener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { Lines.Add(message); }
            public override void WriteLine(string message) { Lines.Add(message); }
        }

        [Fact]
        public void WarningWithExceptionLogsTheTextAndTheException()
        {
            var listener = new LogListener();
            Trace.Listeners.Add(listener);
            try
            {
                new Tracing("Tests", "Tracing").Warning("queue {x} is full", new InvalidOperationException("no room"));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // Assert.Single needs exactly one Write or WriteLine call, so the text and the
            // exception details have to arrive together in one message.
            string line = Assert.Single(listener.Lines);
            Assert.Contains("WARNING: queue {x} is full", line);
            Assert.Contains("EXCEPTION MESSAGE: no room", line);
            Assert.Contains("EXCEPTION TYPE: System.InvalidOperationException", line);
        }
    }
}
