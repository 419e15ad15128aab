using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Recording
{
    /// <summary>
    /// A register recording entry consists of an address/control word followed optionally by one or more write data words
    /// or read data words depending on the operation.
    /// The address word structure:
    /// bits[16:0] -- BAR offset >> offset shift. 
    /// bit[17] -- Peer forwarding
    /// bits[30:18] -- write size minus one (in 32-bit words).
    /// bit[31] -- Stall
    /// </summary>
    public class RecordingBuffer : IRecordingBuffer, ICloneable
    {
        /// <summary>
        /// The lock is static, so every buffer shares it and stream-complete values come from one
        /// counter across all instances.
        /// </summary>
        private static readonly object mLock = new object();

        public const int PEER_BIT = 0x20000;
		public const int STALL_BIT = unchecked((int)0x80000000);

        /// <summary>
        /// Legacy devices have BAR only 4MB. New devices can have up to 256 MB. 
        /// Using 24 bit address with offsetShift 2 limits it to 64MB per device.
        /// By shifting by 22 the address width is increased to 26, but the lowest 2 bits dont care.
        /// </summary>
        public const int DEFAULT_OFFSET_SHIFT = 2;

        /// <summary>
        /// Word stream of address words, each followed by data words. It grows by doubling, so its
        /// length is capacity, not content.
        /// </summary>
        private int[] mBuffer;
        private int mBufferLength;
        private int mBufferIndex;
        /// <summary>
        /// Index of the first user command, just after the leading status write of zero. CmdLength
        /// and RecordingSize count from here.
        /// </summary>
        private int mFirstControlIndex;
        /// <summary>
        /// Set only by CloseRecording to the last word before the trailing status write, so that
        /// write is left out of the command range.
        /// </summary>
        private int mLastControlIndex;
        private readonly int mRegControlStreamStatusAddr;
        private readonly int mRegControlStreamPeerFowardingAddr;
        private readonly int mRegArbEmbeddedControlForwardAddr;
        private bool mClosed;
        private readonly ILogger mLogger = LogManager.RootLogger;
        /// <summary>
        /// Zero means no forwarding address has been recorded yet, so the next EnablePeerForwarding
        /// always emits one.
        /// </summary>
        private int mLastPeerFowardingAddressWritten;
        private static int mGlobalCount;
        private int mOffsetShift = DEFAULT_OFFSET_SHIFT;
        private int mPeerForwarding;
        /// <summary>
        /// Remembers the offset shift used for each forwarding BAR, so Print can decode later
        /// addresses with the shift that encoded them.
        /// </summary>
        private readonly Dictionary<int, int> mOffsetShiftMap = new Dictionary<int, int>();
       
        /// <summary>
        /// Creates a buffer that records a control stream.
        /// </summary>
        /// <param name="size">Initial size of the buffer.</param>
        /// <param name="controlStreamStatusRegAddr">address of control stream status register</param>
        /// <param name="controlStreamPeerForwardingAddr">address of control stream peer forwarding register</param>
        /// <param name="embeddedPeerForwardingAddr">address of arb embedded control peer forwarding register</param>
        public RecordingBuffer(int size, int controlStreamStatusRegAddr, int controlStreamPeerForwardingAddr, int embeddedPeerForwardingAddr)
        {
            mBufferLength = size;
            mBuffer = new int[mBufferLength];
            mBufferIndex = 0;
            mRegControlStreamStatusAddr = controlStreamStatusRegAddr;
            mRegControlStreamPeerFowardingAddr = controlStreamPeerForwardingAddr;
            mRegArbEmbeddedControlForwardAddr = embeddedPeerForwardingAddr;
            InitializeRecording();
        }

        /// <summary>
        /// Shallow copy: the clone shares mBuffer and mOffsetShiftMap with this instance until a
        /// caller replaces them, as GetCopy does with the buffer.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public int[] Buffer
        {
            get { return mBuffer; }
        }

        /// <summary>
        /// Returns the allocated size of the buffer.
        /// </summary>
        public int BufferLength
        {
            get { return mBufferLength; }
        }

        public int BufferIndex
        {
            get { return mBufferIndex; }
        }

        /// <summary>
        /// Returns the number of recorded command entries
        /// </summary>
        public int CmdLength
        {
            get
            {
                int numWord;
                if (mClosed)
                    numWord = mLastControlIndex;
                else
                    numWord = mBufferIndex - 1;
                // Each command is taken as two words, address and data. For example, with the
                // first control word at 2 and the last at 9, (9 - 2 + 1) / 2 = 4 commands.
                return (numWord - mFirstControlIndex + 1) / 2;
            }
        }
		
		/// <summary>
		/// Print the contents of the control buffer to a file.
		/// </summary>
		/// <param name="fileName">The name of the file that will contain the control buffer.</param>
        public void Print(string fileName)
        {
            DateTime dateTime = DateTime.Now;
            string dateTimeFormatted = dateTime.ToString();
            dateTimeFormatted = dateTimeFormatted.Replace('/', '_');
            dateTimeFormatted = dateTimeFormatted.Replace(':', '_');
            fileName = fileName + dateTimeFormatted + ".txt";

            StreamWriter streamWriter = new StreamWriter(fileName);
            Print(streamWriter);
        }

        public void Print(StreamWriter writer)
        {
            int dataCount = 1;
            // Starts at the default shift and is updated from mOffsetShiftMap each time a
            // forwarding-address write is met.
            int offsetShift = 2;
            for (int address = 0; address < mBufferIndex; address += 1 + dataCount)
            {
                writer.WriteLine(AddressDataString(address, ref dataCount, ref offsetShift));
                //an array write is followed by its data words and an optional padding word
                if (dataCount > 1)
                {
                    int j = 1;
                    for (; j <= dataCount; j++)
                        writer.WriteLine(DataOnly(address, j, mBuffer[address + j]));

                    // An array block whose end lands on an odd index is followed by one padding
                    // word. Adding one to dataCount steps the loop over that word.
                    if (((address + j) & 0x1) == 0x1)
                        dataCount++;
                }
           }
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Returns a closed copy of the current recording.
        /// </summary>
        /// <returns></returns>
        public IRecordingBuffer GetCopy()
        {
            // The copy gets two more words of room for the status write that CloseRecording
            // appends, so closing does not need to resize.
            int length = mBufferIndex + 2;  
            int[] buffer = new int[length];
            System.Buffer.BlockCopy(this.mBuffer, 0, buffer, 0, mBufferIndex * sizeof(int));

            RecordingBuffer result = (RecordingBuffer)Clone();
            result.mBuffer = buffer;
            result.mBufferLength = length;
            // Closing takes the shared static lock and draws a new completion value, so the copy
            // ends with its own stream-complete marker.
            result.CloseRecording();
            return result;
        }

        public void Clear()
        {
            InitializeRecording();
        }

        public void Save(BinaryWriter writeStream)
        {
            // Stores the capacity and the used length, then only the used words. Load rebuilds an
            // array of the saved capacity.
            writeStream.Write(mBufferLength);
            writeStream.Write(mBufferIndex);

            for (int i = 0; i < mBufferIndex; i++)
                writeStream.Write(mBuffer[i]);
        }        

        /// <param name="readStream">Stream to read the recording from.</param>
        /// <param name="visaAddressMap">If when the recording was saved the module was in a different slot than when this load
        /// is called, this maps address offsets from the original. Otherwise it is recommended to just send an empty map</param>
        public void Load(BinaryReader readStream, Dictionary<int, int> visaAddressMap)
        {
            int bufferLength = readStream.ReadInt32();
            int bufferIndex = readStream.ReadInt32();
            int dataCount = 0;
            bool modifyPeerForwardingAddr = false;

            int[] buffer = new int[bufferLength];
            
            for (int i = 0; i < bufferIndex; i++)
            {
                int cval = readStream.ReadInt32();
                // dataCount counts down the data words after each address word. When it reaches
                // zero, the next word read is parsed as an address word.
                if (dataCount-- <= 0)
                {
                    bool peerforwarded;
                    bool isAstall;
					int address;
					
					// Shift 0 is enough here because only the word count and the
					// forwarding-address flag are used. The flag comes from the unshifted compare
					// inside ParseAddress.
					ParseAddress(cval, 0, out dataCount, out peerforwarded, out isAstall, out address, out modifyPeerForwardingAddr);
					// An even count is followed by a padding word, read here as one more data word.
					if ((dataCount & 1) == 0)
						dataCount++;
                }
                else if (modifyPeerForwardingAddr && visaAddressMap.Count > 0)
                {
                    // Data written to the forwarding register is a module BAR, so it is remapped
                    // for the current slots. Unknown BARs abort the load.
                    if (!visaAddressMap.ContainsKey(cval))
                        throw new InvalidParameterException(
                            "Current module configuration does not contain the same modules as when the recording was saved.");

                    cval = visaAddressMap[cval];
                }
                buffer[i] = cval;
            }

            mBufferLength = bufferLength;
            mBufferIndex = bufferIndex;
            mBuffer = buffer;                      
        }


        /// <summary>
        /// Converts a closed recording to Arb Embedded control (PF -> AEC).
        /// Writes of the peer forwarding address are redirected to the arb embedded control forwarding register.
        /// </summary>
        public int[] ConvertToArbEmbeddedControlStream()
        {
	        // Only a closed recording has mLastControlIndex set, so the command range is defined
	        // only after closing.
	        if (!mClosed)
                 throw new RecordingBufferException("You must first save a RecordingBuffer before it can be used for arb embedded control.");

            int[] aecInput = new int[RecordingSize];

            var aecIndex = 0;

	        // Steps two words at a time, so every entry must be a single address word plus one
	        // data word. Array writes are rejected below.
	        for (var i = mFirstControlIndex; i <= mLastControlIndex; i += 2)
	        {
                int numDataWords;
                bool isPeerForwarded, isAstall, settingPeerForwardAddress;
                int address;

                ParseAddress(mBuffer[i], 2, out numDataWords, out isPeerForwarded, out isAstall, out address,
                             out settingPeerForwardAddress);

                if (numDataWords != 1)                    
                    throw new RecordingBufferException(
                        $"Arb embedded control can not accept RecordingBuffer array writes.\n\rEncountered an array write to address: 0x{address:x} of size {numDataWords}.");

				// Sets the stall bit on the first command in mBuffer itself, not only in the
				// returned copy, so it stays set after this call.
				if (aecIndex == 0)
					mBuffer[i] |= STALL_BIT;
				
				aecInput[aecIndex] = mBuffer[i];
				aecInput[aecIndex + 1] = mBuffer[i + 1];
				if (settingPeerForwardAddress)
					SwapPeerForwardingAddressToAec(ref aecInput[aecIndex]);
				
				aecIndex += 2;
	        }

	        return aecInput;
        }
        
        public int StreamCompleteValue { get; private set; }

        /// <summary>
        /// Legacy devices have BAR only 4MB. New devices can have up to 256 MB. 
        /// Using 24 bit address with offsetShift 2 limits it to 64MB per device.
        /// By shifting by 22 the address width is increased to 26, but the lowest 2 bits dont care.
        /// </summary>
        public void EnablePeerForwarding(int bar)
        {
            EnablePeerForwarding(bar, DEFAULT_OFFSET_SHIFT);
        }

        /// <summary>
        /// Legacy devices have BAR only 4MB. New devices can have up to 256 MB. 
        /// Using 24 bit address with offsetShift 2 limits it to 64MB per device.
        /// By shifting by 22 the address width is increased to 26, but the lowest 2 bits dont care.
        /// </summary>
        public void EnablePeerForwarding(int bar, int offsetShift)
        {
            // The forwarding register is written only when the target BAR changes, so back-to-back
            // writes to one slave share a single setup write.
            if (mLastPeerFowardingAddressWritten != bar)
            {
                if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
                    mLogger.LogAppend(new LoggingEvent(LogLevel.Fine,"Enable peer forwarding. Bar=0x{0:x8}", bar));
                // The setup write must go to the master, unforwarded and with the default shift.
                // Forwarding is switched on only after it is appended.
                mPeerForwarding = 0; //Write the peer forwarding address to the master itself
                mOffsetShift = DEFAULT_OFFSET_SHIFT;
                mLastPeerFowardingAddressWritten = bar;
                AppendAddressAndData(mRegControlStreamPeerFowardingAddr, bar);
            }
            mOffsetShift = offsetShift;
            mPeerForwarding = PEER_BIT;
            mOffsetShiftMap[bar] = offsetShift;
        }

        public void DisablePeerForwarding()
        {
            if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
                mLogger.LogAppend(new LoggingEvent(LogLevel.Fine,"Disable peer forwarding"));
            mOffsetShift = DEFAULT_OFFSET_SHIFT;
            mPeerForwarding = 0;
            mLastPeerFowardingAddressWritten = 0;
        }

        public void AppendData(int data)
        {
            // Doubling needs a non-zero start size. A buffer created with size 0 would stay at
            // length 0.
            if (mBufferIndex == mBufferLength)
            {
                // Double the buffer size
                mBufferLength *= 2;
                Array.Resize(ref mBuffer, mBufferLength);
            }

            mBuffer[mBufferIndex++] = data; ;
        }

        public void AppendAddress(int stallBit, int barOffset)
        {
            // 131071 is 0x1FFFF, the 17-bit offset field. For example, with shift 2, offset 0x224
            // is encoded as 0x89.
            int addr = stallBit | mPeerForwarding | ((barOffset >> mOffsetShift) & 131071);

            AppendData(addr);
        }

        /// <summary>
        /// Appends an address word without stall followed by a single data word.
        /// </summary>
        /// <param name="barOffset"></param>
        /// <param name="Data"></param>
        public void AppendAddressAndData(int barOffset, int Data)
        {
            AppendAddress(0, barOffset);
            AppendData(Data);
        }

        public void AppendAddressAndWriteData(int stallBit, int barOffset, int Data)
        {
            AppendAddress(stallBit, barOffset);
            AppendData(Data);
        }

        public void AppendAddressAndWriteData(int stallBit, int barOffset, long Data)
        {
            AppendAddressAndWriteData(stallBit, barOffset, (int)Data);
            // The high half goes to the next 32-bit register and is written without stall, so only
            // the low word carries the caller's stall bit.
            AppendAddressAndData(barOffset + sizeof(int),(int)(Data >> 32));
        }

        public void Append(int[] data, int offset, int len)
        {
            // The check uses >=, so after the copy at least one free word always remains.
            if (mBufferIndex + len >= mBufferLength)
            {
                while (mBufferIndex + len >= mBufferLength)
                    mBufferLength *= 2;

                Array.Resize(ref mBuffer, mBufferLength);
            }
            System.Buffer.BlockCopy(data, offset * sizeof(int), mBuffer, mBufferIndex * sizeof(int), len * sizeof(int));
            mBufferIndex += len;
        }

        private string AddressDataString(int i, ref int dataCount, ref int offsetShift)
        {
            bool bSettingPeerForwardAddress;
            string notes;
            string str = string.Format(CultureInfo.InvariantCulture, "{0:x4}   ", i);
            str += AddressAsString(mBuffer[i], offsetShift, out dataCount, out notes, out bSettingPeerForwardAddress);
            if (bSettingPeerForwardAddress)
            {
                if (mOffsetShiftMap.ContainsKey(mBuffer[i + 1]))
                    offsetShift = mOffsetShiftMap[mBuffer[i + 1]];
                else
                     offsetShift = DEFAULT_OFFSET_SHIFT;
            }
            if (dataCount == 1)
                str += DataAsString(mBuffer[i + 1]) + " " + notes;
            else
                str += "                 " + notes;
            return str;
        }

        private static string DataAsString(int data)
        {
            return string.Format(CultureInfo.InvariantCulture, "  Data: 0x{0:x8}", data);
        }

        private static string DataOnly(int i, int j, int data)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:x4} / {1}   ", new object[] { i + j, j - 1 }) + "    " + DataAsString(data);
        }

        private void ParseAddress(int addrWord, int offsetShift, out int numDataWords, out bool isPeerForwarded, out bool isAstall, out int address, out bool settingPeerForwardAddress)
        {
            // The 13-bit size field stores count minus one, so a field of 0 means one data word.
            numDataWords = ((addrWord >> 18) & 0x1fff) + 1;
            isPeerForwarded = ((addrWord & PEER_BIT) == PEER_BIT);
            int shiftAmt = isPeerForwarded ? offsetShift : DEFAULT_OFFSET_SHIFT;
            // Forwarded addresses use the caller's shift. Non-forwarded addresses always use the
            // default shift, matching how AppendAddress encoded them.
            address = (addrWord & 131071) << shiftAmt;
            isAstall = ((addrWord & STALL_BIT) == STALL_BIT);

            // Check to see what offsentShift should be for subsequent commands.
            settingPeerForwardAddress = (address == mRegControlStreamPeerFowardingAddr);
        }

        private void SwapPeerForwardingAddressToAec(ref int addrWord)
        {
	        if (addrWord == -1)
		        throw new RecordingBufferException("Arb embedded control not supported.");

	        //Clear lower 17 bits
	        addrWord = addrWord & unchecked((int) 0xfffe0000);

	        // Encodes with the current mOffsetShift, which after closing is the default shift,
	        // since CloseRecording disables peer forwarding.
	        addrWord = addrWord | ((mRegArbEmbeddedControlForwardAddr >> mOffsetShift) & 131071);	//Clear upper 15 bits leaving only able 17 bits address
        }

        private string AddressAsString(int addr, int offsetShift, out int dataCount, out string notes, out bool bSettingPeerForwardAddress)
        {
            bool isPF;
            bool isAstall;
			int address;
            ParseAddress(addr, offsetShift, out dataCount, out isPF, out isAstall, out address, out bSettingPeerForwardAddress);

            notes = string.Empty;
			
            if (isPF)
                notes = notes + "PF Write";
            if (isAstall)
                notes = notes + "Stall";

            if( dataCount > 1 )
                notes = notes + " Data Array:" + dataCount; 
			
			int shiftAmt = isPF ? offsetShift : DEFAULT_OFFSET_SHIFT;
            string str = string.Format("Addr: 0x{0:x5} | 0x{1:x5} ", address >> shiftAmt, address);

            // These fixed-offset labels are given only to plain writes, meaning not forwarded, not
            // stalled and not array writes.
            if (notes == string.Empty)
            {
                switch (address)
                {
                    case 0x224:
                        notes = "Set PF address";
                        break;
                    case 0x3EC:
                        notes = "Write Done Count";
                        break;
                    case 0x460:
                        notes = "Event Reg";
                        break;
                    case 0x54:
                        notes = "Timer Reg";
                        break;
                    case 0x4:
                        notes = "Control Reg";
                        break;
                    case 0x1c:
                        notes = "Resume Reg";
                        break;
                }
            }
            return str;
        }

        private int RecordingSize
        {
            get { return mLastControlIndex - mFirstControlIndex + 1; }
        }

        private void CloseRecording()
        {
            lock (mLock)
                    {
                // The value is unique within the process and increments on every close, so the
                // master can tell which stream has finished.
                StreamCompleteValue = ++mGlobalCount;

                // Clear Peer Forwarding
                DisablePeerForwarding();

                // Record end of commands for caller
                mLastControlIndex = mBufferIndex - 1;

                // Complete control stream with done value.
                AppendAddressAndData(mRegControlStreamStatusAddr, StreamCompleteValue);
                mClosed = true;
            }
        }

        private void InitializeRecording()
        {
            mBufferIndex = 0;
            DisablePeerForwarding();

            // The stream starts by clearing the status register to 0, so a later completion value
            // is a change from zero.
            AppendAddressAndData(mRegControlStreamStatusAddr, 0);

            mFirstControlIndex = mBufferIndex;
            mLastPeerFowardingAddressWritten = 0;
            mClosed = false;
        }
    }
}
