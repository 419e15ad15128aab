// Stand-in for the InternalTest library's test status enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>
    /// State of a test or of a test run.
    /// </summary>
    public enum TestStatus
    {
        /// <summary>Not run.</summary>
        Inactive,
        /// <summary>Running.</summary>
        Started,
        /// <summary>Results are being handed over; they are final.</summary>
        Finishing,
        /// <summary>Complete.</summary>
        Done,
        /// <summary>Complete and passed.</summary>
        Pass,
        /// <summary>Stopped by an error.</summary>
        Aborted,
        /// <summary>Stopped on request.</summary>
        Cancelled
    }
}
