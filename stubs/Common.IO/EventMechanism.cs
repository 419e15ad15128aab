// Stand-in for the Common.IO event mechanism enumeration (outside assembly, not available here).
namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// How a session delivers events (VISA mechanism codes).
    /// </summary>
    public enum EventMechanism
    {
        /// <summary>Events call the installed handlers.</summary>
        Handler = 2,
    }
}
