// Stand-in for the Common.IO VISA socket session (outside assembly, not available here).
namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// A VISA session forwarded through a VISA socket server. Like VisaSession it needs the VISA
    /// library, which is not available here, so it never opens.
    /// </summary>
    public class VisaSocketSession : VisaSession
    {
        /// <summary>
        /// Creates a session to the socket server at serverName:port.
        /// </summary>
        public VisaSocketSession(AddressSpace mode, short terminationCharacter, string serverName, int port, bool terminationEnabled)
        {
        }
    }
}
