// Stand-in for the InternalTest library's test events interface (outside assembly, not available here).
using System;

namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>
    /// Source of test events.
    /// </summary>
    public interface ITestEvents
    {
        /// <summary>Raised on every status change of a test.</summary>
        event EventHandler<TestEventArgs> TestEvent;
    }
}
