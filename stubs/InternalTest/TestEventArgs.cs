// Stand-in for the InternalTest library's test event arguments (outside assembly, not available here).
using System;

namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>
    /// Progress, status and results reported by a test. A subscriber may set AbortRequest to ask
    /// the test to stop.
    /// </summary>
    public class TestEventArgs : EventArgs
    {
        /// <summary>
        /// Reports a status change with its progress and message.
        /// </summary>
        public TestEventArgs(TestStatus status, int progress, string message)
        {
            Status = status;
            Progress = progress;
            Message = message;
        }

        /// <summary>
        /// Reports a status change that carries results (a record or a results collection).
        /// </summary>
        public TestEventArgs(TestStatus status, int progress, string message, object results)
            : this(status, progress, message)
        {
            Results = results;
        }

        /// <summary>
        /// Reports an error; the test is aborted.
        /// </summary>
        public TestEventArgs(string message, Exception error)
            : this(TestStatus.Aborted, 0, message)
        {
            Error = error;
        }

        /// <summary>Set by a subscriber to ask the test to stop.</summary>
        public bool AbortRequest { get; set; }

        /// <summary>The error, if any.</summary>
        public Exception Error { get; private set; }

        /// <summary>Message for the status.</summary>
        public string Message { get; private set; }

        /// <summary>Progress in percent.</summary>
        public int Progress { get; private set; }

        /// <summary>Results handed over, if any.</summary>
        public object Results { get; private set; }

        /// <summary>The status reported.</summary>
        public TestStatus Status { get; private set; }
    }
}
