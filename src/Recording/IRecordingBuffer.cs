using System;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Recording
{
    /// <summary>
    /// Interface implemented by Feldspar-based instruments.
    /// </summary>
    public interface IRecordingBuffer : ICloneable
    {
        /// <summary>
        /// Command buffer (Last valid stored data until BuferIndex)
        /// </summary>
        int[] Buffer { get; }

        /// <summary>
        /// Commnad buffer length
        /// </summary>
        int BufferLength { get; }

        /// <summary>
        /// Only Buffer entries below this index hold recorded commands; entries from it up to
        /// BufferLength are not valid data.
        /// </summary>
        int BufferIndex { get; }

        /// <summary>
        /// Command length
        /// </summary>
        int CmdLength { get; }

        /// <summary>
        /// Prints command buffer to text file
        /// </summary>
        /// <param name="fileName">File name</param>
        void Print( string fileName );

        /// <summary>
        /// Prints command buffer to opened stream
        /// </summary>
        /// <param name="Writer">StreamWriter</param>
        void Print( System.IO.StreamWriter Writer );

        /// <summary>
        /// Returns a copy of IRecordingBuffer
        /// </summary>
        /// <returns>IRecordingBuffer</returns>
        IRecordingBuffer GetCopy( );

        /// <summary>
        /// Clears stored command buffer
        /// </summary>
        void Clear( );

        /// <summary>
        /// Save to stream
        /// </summary>
        /// <param name="WriteStream">Binary writer stream</param>
        void Save( System.IO.BinaryWriter WriteStream );

        /// <summary>
        /// Loads from stream
        /// </summary>
        /// <param name="ReadStream">Binary reader stream</param>
        /// <param name="VisaAddressMap"></param>
        void Load( System.IO.BinaryReader ReadStream, Dictionary<int, int> VisaAddressMap );

        int[] ConvertToArbEmbeddedControlStream( );

        /// <summary>
        /// Adds specific command into command buffer
        /// </summary>
        /// <param name="BAR">PCI BAR</param>
        void EnablePeerForwarding( Int32 BAR );

        /// <summary>
        /// Adds specific command into command buffer
        /// </summary>
        /// <param name="BAR">PCI BAR</param>
        /// <param name="OffsetShift">Offset shift</param>
        void EnablePeerForwarding( Int32 BAR, Int32 OffsetShift );

        /// <summary>
        /// Adds specific command into command buffer
        /// </summary>
        void DisablePeerForwarding( );

        int StreamCompleteValue { get; }
        /// <summary>
        /// Each Append call extends the recorded region of Buffer, which ends at BufferIndex.
        /// </summary>
        void AppendData( Int32 data );
        void AppendAddress( Int32 stallBit, Int32 BARoffset );
        void AppendAddressAndData( Int32 BARoffset, Int32 Data );
        void AppendAddressAndWriteData( Int32 stallBit, Int32 BARoffset, Int32 Data );
        /// <summary>
        /// Overload for 64-bit data. An int argument binds to the Int32 overload above, so pass a
        /// long when the register expects 64 bits.
        /// </summary>
        void AppendAddressAndWriteData( Int32 stallBit, Int32 BARoffset, Int64 Data );
        /// <summary>
        /// Appends the len words of data that begin at index offset.
        /// </summary>
        void Append( int[] data, Int32 offset, Int32 len );
    }
}
