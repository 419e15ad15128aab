/*
 * Renders each log event into one reused text buffer and sends it as a single ASCII UDP datagram
 * to a configured host and port. Initialize reads Port and Address, falling back to port 51515 and
 * the loopback address, and connects a UdpClient. If connecting throws, PortOpen stays false and
 * Append silently drops every event. Caching is turned off.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace Keysight.ModularInstruments.Core.Utility.Log.Appenders
{
    /// <summary>
    /// This appender sends data to a port by using UDP.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class UdpAppender : AbstractAppender
    {
        private readonly StringBuilder mBuffer = new StringBuilder(1024);
        private UdpClient mClient;
        private TextWriter mWriter;
        private int Port { get; set; }
        private bool PortOpen { get; set; }

        internal override void Initialize(System.Collections.Specialized.NameValueCollection properties)
        {
            base.Initialize(properties);
            mWriter = new StringWriter(mBuffer);
            int port;
            // A missing Port defaults to 51515, and so does an unparsable one such as "abc".
            if (!int.TryParse(properties.Get("Port") ?? "51515", out port))
            {
                port = 51515;
            }

            // Only the dynamic port range 49152 to 65535 is accepted; for example, 8080 falls back
            // to 51515.
            if (port < 49152 || port > 65535)
            {
                port = 51515; // Use default port.
            }

            Port = port;
            IPAddress ipAddress = null;
            string hostname = properties.Get("Address") ?? string.Empty;
            try
            {
                // An empty Address or "Loopback" in any letter case skips the DNS lookup.
                // Otherwise the first IPv4 address is taken, and a host with no IPv4 address falls
                // back to loopback.
                if (!string.IsNullOrEmpty(hostname) &&
                    !hostname.Equals("Loopback", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (IPAddress ip in Dns.GetHostEntry(hostname).AddressList)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddress = ip;
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Bad luck, we will use loopback since we don't know the exact format of the AddressList field.
            }

            if (ipAddress == null)
            {
                ipAddress = IPAddress.Loopback; 
            }
            
            try
            {
                // Connect on a UDP client only fixes the default remote endpoint and sends
                // nothing, so the port being open does not mean anyone is listening.
                OpenPort(ipAddress);
                PortOpen = true;
            }
            catch (Exception)
            {
                // Perhaps it wasn't possible to open the port. Just disable.
                PortOpen = false;
            }
        }

        public override bool EnableCaching
        {
            get { return false; } // Disable internal buffering.  
        }

        public override char SpecialFormating
        {
            get
            {
                return '\u0008'; // This is to avoid the format support.
            }
        }
        private void OpenPort(IPAddress ip)
        {
            mClient = new UdpClient();
            mClient.Connect(ip, Port);    
        }

        protected override void OnClose()
        {
            mClient.Close();
        }

        public override void Append(LoggingEvent logEvent)
        {
            if (PortOpen)
            {   
                // The lock serializes use of the shared buffer, writer and client. Resetting
                // Length drops the previous event's text before rendering the new one.
                lock (mBuffer)
                {
                    mBuffer.Length = 0;
                    RenderLoggingEvent(mWriter, logEvent);

                    // ASCII encoding replaces any non-ASCII character with '?'.
                    byte[] data = Encoding.ASCII.GetBytes(mBuffer.ToString());
                    mClient.Send(data, data.Length);
                }
            }
        }

        /// <summary>
        /// Ignores every name and value; settings are read only in Initialize.
        /// </summary>
        public override void SetProperty(string name, string value)
        {
        }
    }
}
