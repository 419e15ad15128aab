using System;
using System.Text;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// A block of 32-bit words at an offset of an address space, read and written through the
    /// register driver. It has no cached value: as an IRegister (of type Buffer) its Value32 is
    /// the live first word, and Apply and UpdateRegVal do nothing.
    /// </summary>
    public class Buffer32 : IRegister
    {
        private static readonly ILogger mLogger = LogManager.RootLogger;
        private readonly object mResource = new object();
        private readonly string mName;
        private readonly AddressSpace mSpace;
        private readonly int mOffset;
        private readonly int mSizeInBytes;

        /// <summary>
        /// Creates a buffer.
        /// </summary>
        /// <param name="buffName">name of the buffer</param>
        /// <param name="bar">address space of the buffer</param>
        /// <param name="startAddr">offset of the first word in the address space</param>
        /// <param name="size">size of the buffer in bytes</param>
        /// <param name="regDriver">driver that moves the data</param>
        public Buffer32(string buffName, AddressSpace bar, int startAddr, int size, IRegDriver regDriver)
        {
            this.mName = buffName;
            this.mSpace = bar;
            this.mOffset = startAddr;
            this.mSizeInBytes = size;
            this.Driver = regDriver;
        }

        /// <summary>Driver that moves the data.</summary>
        public IRegDriver Driver { get; }

        /// <summary>Name of the buffer.</summary>
        public string Name { get { return this.mName; } }

        /// <summary>Name after the first underscore.</summary>
        public string NameBase
        {
            get
            {
                int uscorePos = this.mName.IndexOf('_');
                return uscorePos > 0 ? this.mName.Substring(uscorePos + 1) : this.mName;
            }
        }

        /// <summary>Offset of the first word in the address space.</summary>
        public int Offset { get { return this.mOffset; } }

        /// <summary>Size of the buffer in bytes.</summary>
        public int SizeInBytes { get { return this.mSizeInBytes; } }

        /// <summary>Always RegType.Buffer.</summary>
        public RegType RegType { get { return RegType.Buffer; } }

        /// <summary>Lock object for sequences of buffer operations.</summary>
        public object Resource { get { return this.mResource; } }

        /// <summary>Always false: a buffer is not read by register block refreshes.</summary>
        public bool IsMemoryMapped { get { return false; } set { } }

        /// <summary>Always false.</summary>
        public bool IsWriteOnly { get { return false; } }

        /// <summary>Always false: a buffer has nothing to apply.</summary>
        public bool NeedApply { get { return false; } set { } }

        /// <summary>Dirty bit of the group the buffer belongs to (never set by the buffer).</summary>
        public IDirtyBit GroupDirtyBit { get; set; }

        /// <summary>A buffer has no bit fields.</summary>
        public IBitField[] Fields { get; set; }

        /// <summary>-1: no bit fields.</summary>
        public int FirstBF { get { return -1; } }

        /// <summary>-1: no bit fields.</summary>
        public int LastBF { get { return -1; } }

        /// <summary>0: no bit fields.</summary>
        public int NumBitFields { get { return 0; } }

        /// <summary>The first word of the buffer, read or written directly.</summary>
        public int Value32
        {
            get { return this.Driver.RegRead(this.mSpace, this.mOffset); }
            set { this.Driver.RegWrite(this.mSpace, this.mOffset, value); }
        }

        /// <summary>Not supported by a buffer.</summary>
        public long Value64
        {
            get { throw new NotSupportedException("Buffer32 has no 64-bit value"); }
            set { throw new NotSupportedException("Buffer32 has no 64-bit value"); }
        }

        /// <summary>Not supported: a buffer has no bit fields.</summary>
        public IBitField GetField(uint index)
        {
            throw new NotSupportedException("Buffer32 has no bit fields");
        }

        /// <summary>Reads the first word of the buffer.</summary>
        public int Read32()
        {
            return this.Value32;
        }

        /// <summary>Writes the first word of the buffer.</summary>
        public void Write32(int registerValue)
        {
            this.Value32 = registerValue;
        }

        /// <summary>Writes the first word of the buffer through the given driver (own driver if null).</summary>
        public void Write32(IRegDriver driver, int registerValue)
        {
            (driver ?? this.Driver).RegWrite(this.mSpace, this.mOffset, registerValue);
        }

        /// <summary>Not supported by a buffer.</summary>
        public void Write64(IRegDriver driver, long registerValue)
        {
            throw new NotSupportedException("Buffer32 has no 64-bit value");
        }

        /// <summary>Nothing to apply.</summary>
        public void Apply(bool forceApply)
        {
        }

        /// <summary>Nothing to apply.</summary>
        public void Apply(IRegDriver driver, bool forceApply)
        {
        }

        /// <summary>Nothing to refresh.</summary>
        public void UpdateRegVal()
        {
        }

        /// <summary>Nothing to refresh.</summary>
        public void UpdateRegVal32(int value)
        {
        }

        /// <summary>Not supported by a buffer.</summary>
        public void UpdateRegVal64(long value)
        {
            throw new NotSupportedException("Buffer32 has no 64-bit value");
        }

        /// <summary>No bit fields to verify.</summary>
        public void VerifyBitFields()
        {
        }

        /// <summary>
        /// Reads num32BitWords words from the start of the buffer.
        /// </summary>
        public int[] Read(int num32BitWords)
        {
            this.Log(RegisterLoggingEvent.OperationType.BufRd32s_beg, num32BitWords * 4);
            int[] data = this.Driver.ArrayRead32(this.mSpace, this.mOffset, num32BitWords);
            this.Log(RegisterLoggingEvent.OperationType.BufRd32s_end, num32BitWords * 4);
            return data;
        }

        /// <summary>
        /// Reads numBytes bytes from the start of the buffer into buf, from index on.
        /// </summary>
        public void Read(byte[] buf, int index, int numBytes)
        {
            this.Log(RegisterLoggingEvent.OperationType.BufRd8s_beg, numBytes);
            this.Driver.ArrayRead(this.mSpace, this.mOffset, ref buf, index, numBytes);
            this.Log(RegisterLoggingEvent.OperationType.BufRd8s_end, numBytes);
        }

        /// <summary>
        /// Reads numBytes bytes from the buffer's FIFO into buf, from index on.
        /// </summary>
        public void ReadFifo(byte[] buf, int index, int numBytes)
        {
            this.Log(RegisterLoggingEvent.OperationType.BufRd8s_beg, numBytes);
            this.Driver.ReadFifo(this.mSpace, this.mOffset, numBytes, buf, index);
            this.Log(RegisterLoggingEvent.OperationType.BufRd8s_end, numBytes);
        }

        /// <summary>
        /// Writes the words of data to the start of the buffer.
        /// </summary>
        public void Write(int[] data)
        {
            this.Driver.ArrayWrite(this.mSpace, this.mOffset, data, data.Length);
            this.Log(this.Driver.IsRecordingSession ? RegisterLoggingEvent.OperationType.BufWr32sCS : RegisterLoggingEvent.OperationType.BufWr32s, data.Length * 4);
        }

        /// <summary>
        /// Writes numBytesToWrite bytes of data, from arrayStartIndex on, to the start of the buffer.
        /// </summary>
        public void Write(byte[] data, int arrayStartIndex, int numBytesToWrite)
        {
            this.Driver.ArrayWrite(this.mSpace, this.mOffset, data, arrayStartIndex, numBytesToWrite);
            this.Log(this.Driver.IsRecordingSession ? RegisterLoggingEvent.OperationType.BufWr8sCS : RegisterLoggingEvent.OperationType.BufWr8s, numBytesToWrite);
        }

        /// <summary>
        /// Logs countInBytes bytes of array8, from startIndex on, as hex, 16 bytes a line, at
        /// level Finest.
        /// </summary>
        public static void LogBuffer8(string title, byte[] array8, int startIndex, int countInBytes)
        {
            if (!mLogger.IsLoggingEnabledFor(LogLevel.Finest))
                return;

            StringBuilder sb = new StringBuilder(title);
            for (int i = 0; i < countInBytes; i++)
            {
                if (i % 16 == 0)
                    sb.AppendLine().AppendFormat("  {0:X4}:", i);
                sb.AppendFormat(" {0:X2}", array8[startIndex + i]);
            }
            mLogger.LogAppend(new LoggingEvent(LogLevel.Finest, sb.ToString()));
        }

        private void Log(RegisterLoggingEvent.OperationType operation, int countInBytes)
        {
            if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
            {
                RegisterLoggingEvent logEvent = new RegisterLoggingEvent(LogLevel.Fine, countInBytes, this);
                logEvent.Operation = operation;
                mLogger.LogAppend(logEvent);
            }
        }
    }
}
