// Stand-in for the InternalTest library's test manager interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>
    /// Runs a set of tests and gathers their results.
    /// </summary>
    public interface ITestManager
    {
        /// <summary>Events raised while the tests run.</summary>
        ITestEvents TestEvents { get; }

        /// <summary>Set to ask the running tests to stop.</summary>
        bool AbortRequest { get; set; }

        /// <summary>Gives the result code, message and log of the last run.</summary>
        TestStatus GetResults(out int Code, out string Message, out string Log);

        /// <summary>Saves the log of the last run for the given model and serial number.</summary>
        void SaveTestLog(string Model, string SerialNumber);

        /// <summary>Starts a run of the given type.</summary>
        TestStatus Start(InternalTestType testType, object args);

        /// <summary>Waits up to timeout milliseconds and returns the current status.</summary>
        TestStatus WaitUntilComplete(int timeout, out int progress, out string message);
    }
}
