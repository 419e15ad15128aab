// Stand-in for the InternalTest library's test interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>
    /// A single test that runs asynchronously.
    /// </summary>
    public interface ITest
    {
        /// <summary>Events the test raises.</summary>
        ITestEvents TestEvents { get; }

        /// <summary>Name of the test.</summary>
        string Name { get; }

        /// <summary>Starts the test with the given resources and arguments.</summary>
        TestStatus Start(object[] resources, object args);

        /// <summary>Waits up to timeout milliseconds and returns the current status.</summary>
        TestStatus WaitUntilComplete(int timeout, out int progress, out string message);
    }
}
