// Stand-in for the Common.IO termination character enumeration (outside assembly, not available here).
namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// Characters that terminate a message on a socket session.
    /// </summary>
    public enum TerminationTypeCharacter
    {
        /// <summary>Line feed, '\n'.</summary>
        LineFeed = 10,
    }
}
