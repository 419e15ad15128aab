// Stand-in for the Common.IO VISA socket session (outside assembly, not available here).
namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>
    /// A VISA session forwarded through a VISA socket server. There is no socket server here:
    /// Open throws a VisaException that says so, and the members that need an open session throw.
    /// </summary>
    public class VisaSocketSession : VisaSession
    {
        private readonly string mServerName;
        private readonly int mPort;

        /// <summary>
        /// Creates a session to the socket server at serverName:port.
        /// </summary>
        public VisaSocketSession(AddressSpace mode, short terminationCharacter, string serverName, int port, bool terminationEnabled)
        {
            mServerName = serverName;
            mPort = port;
        }

        /// <summary>Throws a VisaException: there is no VISA socket server here.</summary>
        public override void Open(string resourceDescriptor, int timeout, bool idQuery, bool reset)
        {
            throw new VisaException(string.Format("Cannot open '{0}': no VISA socket server at {1}:{2} is available.", resourceDescriptor, mServerName, mPort));
        }
    }
}
