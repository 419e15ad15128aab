// Stand-in for the InternalTest library's test type enum (outside assembly, not available here).
namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>
    /// Kind of internal test run.
    /// </summary>
    public enum InternalTestType
    {
        /// <summary>A legacy test.</summary>
        Legacy,
        /// <summary>A self-test.</summary>
        SelfTest,
        /// <summary>A verification.</summary>
        Verify
    }
}
