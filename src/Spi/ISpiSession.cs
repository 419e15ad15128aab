namespace Keysight.ModularInstruments.Core.Spi
{
    /// <summary>General interface for access of SPI Devices</summary>
    public interface ISpiSession
    {
        #region Public Properties: Specific
        /// <summary>Name of the peripheral device associated with this SPI Session</summary>
        string Name { get; }

        /// <summary>Controls whether SPI Session is in BitSwap mode</summary>
        bool BitSwap { get; set; }

        /// <summary>Controls which bit is transmitted or received first on the SPI bus</summary>
        BitOrder FirstBit { get; set; }
        #endregion

        #region Public Methods: General
        /// <summary>Selects the peripheral device so that it responds to the SPI Bus</summary>
        void Select( );

        /// <summary>Deselect all peripherals so none respond to the SPI Bus</summary>
        void Deselect( );

        /// <summary>Default operation is to set the SPI Session's enable() automatically in Send/Receive. Can be called to disable this
        /// autoselect behavior.</summary>
        void AutoSelect( );
        #endregion

        #region Public Methods: Sending
        /// <summary>Send the specified byte</summary>
        void SendByte( byte Data );

        /// <summary>Send the specified short</summary>
        void SendWord( short Data );

        /// <summary>Send the specified integer</summary>
        void SendInteger( int Data );

        /// <summary>Send the specified block</summary>
        void SendBlock( byte[] Data );

        /// <summary>Wait for all data to be sent/transceived prior to doing anything else</summary>
        void Wait( );

        byte ReceiveByte( );

        /// <summary>
        /// Sends Prompt while clocking in the reply, since an SPI device can only answer while the
        /// master transmits.
        /// </summary>
        byte ReceiveByteWithPrompt( byte Prompt );

        /// <summary>
        /// The word and integer forms send a prompt of the same width as the value they return.
        /// </summary>
        short ReceiveWordWithPrompt( short Prompt );

        int ReceiveIntegerWithPrompt( int Prompt );

        /// <summary>Send the the 'First' byte and then listen for 'Second'</summary>
        byte ReceiveByteWithPrompt( byte First, byte Second );

        /// <summary>Receive a block of 'Count' bytes of unknown data and send 'Prompt' one-at-a-time</summary>
        byte[] ReceiveBlock( int Count, byte Prompt );

        /// <summary>Only receive a block of 'Count' bytes of unknown data</summary>
        byte[] ReceiveBlock( int Count );

        /// <summary>
        /// Fills the supplied array in place. Its length sets how many bytes are received, so a
        /// zero-length array receives nothing.
        /// </summary>
        void ReceiveBlock( byte[] Data );

        /// <summary>
        /// Status word of the bus master. It is a short, so a set bit 15 reads as a negative value.
        /// </summary>
        short MasterStatus { get; }
        #endregion

        #region Public Methods: Error Query, Sharing
        /// <summary>Queries the SPI Session for errors</summary>
        bool ErrorQuery( );

        /// <summary>Locks the Session for exclusive access on the SPI Bus</summary>
        bool Lock( int TimeoutMilliseconds );

        /// <summary>Locks the Session for exclusive access on the SPI Bus</summary>
        bool Lock( );

        /// <summary>Unlocks the Session from exclusive access on the SPI Bus</summary>
        void Unlock( );

        /// <summary>Closes the Session</summary>
        void Close( );
        #endregion
    }
}
