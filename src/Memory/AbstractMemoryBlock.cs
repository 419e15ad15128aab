/*
 * Base for a block of device memory: it keeps the block's size and an address mask, checks each
 * transfer request against them, and leaves the 8- and 32-bit transfers to subclasses. Test()
 * checks the whole requested range, then runs a sequential pass that writes every block before
 * reading them all back, and, only if that passed, a timed pass that writes and re-reads randomly
 * placed runs of words. Both passes go through the subclass's Write32 and Read32, append
 * mismatches and rates to one StringBuilder, and share static duration and error limits. Static
 * helpers convert between short or int arrays and byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Memory
{
    public abstract class AbstractMemoryBlock : IMemoryBlock
    {
        protected AbstractMemoryBlock(string name, long sizeInBytes)
        {
            Name = name;
            Size = sizeInBytes;
            IsNonvolatile = false;
            AccessType = MemoryAccessType.ReadWrite;
            IsTestSequentialIncluded = true;
            IsTestRandomIncluded = true;
            // All bits set means no address bit is forbidden, so any in-range address passes the
            // mask check; a mask of ~3L would instead require 4-byte alignment and reject address
            // 6, because 6 & 3 = 2.
            AddressMask = ~(long)0;
        }

        public string Name { get; protected set; }
        public long Size { get; protected set; }
        public virtual int Status { get; protected set; }
        public bool IsNonvolatile { get; protected set; }
        public MemoryAccessType AccessType { get; protected set; }

        /// <summary>
        /// Bits cleared here must be zero in every address given to the Validate* methods and in
        /// each run address TestRandomBlocks picks; unlike the other properties it has a public
        /// setter.
        /// </summary>
        public long AddressMask { get; set; }

        /// <summary>
        /// The base block knows only mode 0: reading always returns 0 and setting any other value
        /// throws PropertyNotSupportedException naming the block.
        /// </summary>
        public virtual int WriteProtectMode
        {
            get { return 0; }
            set
            {
                if (value != 0)
                {
                    throw new PropertyNotSupportedException(string.Format(
                        "WriteProtectMode!=0 is not supported for this memory block ('{0}').", Name));
                }
            }
        }

        /// <summary>
        /// Empty virtual hooks that do nothing here; the transfer and test code in this class does
        /// not call them.
        /// </summary>
        public virtual void ConfigureReadOperation(long Address)
        {
        }

        public virtual void ConfigureWriteOperation(long Address)
        {
        }

        /// <summary>
        /// 16-bit access is optional, unlike the abstract 8- and 32-bit accessors: the default
        /// throws NotImplementedException naming the concrete type, so callers must know the
        /// subclass overrides it.
        /// </summary>
        public virtual void Read16(long Address, long NumberOfShorts, ref short[] Data)
        {
            throw new NotImplementedException(string.Format("Read16() is not implemented for {0}", GetType()));
        }

        public abstract void Read32(long Address, long NumberOfWords, ref int[] Data);

        public abstract void Read8(long Address, long NumberOfBytes, ref byte[] Data);

        public virtual void Write16(long Address, long Offset, long NumberOfShorts, ref short[] Data)
        {
            throw new NotImplementedException(string.Format("Write16() is not implemented for {0}", GetType()));
        }
        /// <summary>
        /// Offset is an element index into Data where the source values start, as the Validate*
        /// overloads that take Data check Offset + count against Data.Length.
        /// </summary>
        public abstract void Write32(long Address, long Offset, long NumberOfWords, ref int[] Data);
        public abstract void Write8(long Address, long Offset, long NumberOfBytes, ref byte[] Data);

        ///<summary> Performs memory tests defined in flags, using provided start address and number of blocks. </summary>
        ///<remarks> Returns true if all tests pass, or false if any error occurs.</remarks>
        public virtual bool Test(long startAddress, int blockSizeInBytes, long numberOfBlocks, int seed, out string results)
        {
            // Checks the whole tested range, numberOfBlocks * blockSizeInBytes bytes from
            // startAddress, before anything is written; e.g. Size 0x1000, start 0x800 and 3 blocks
            // of 0x300 bytes fail because 0x800 + 0x900 > 0x1000.
            ValidateByteOperation(startAddress, numberOfBlocks * blockSizeInBytes);
            // Both passes split blocks into 32-bit words and form addresses as start + 4 * n, so
            // start and block size must be multiples of 4; a block size of zero or less is
            // rejected as well.
            if (((startAddress & 0x3) != 0) || ((blockSizeInBytes & 0x3) != 0) || (blockSizeInBytes <= 0))
            {
                throw new InvalidParameterException(string.Format(
                    "Test() requires StartAddress (0x{0:x}) to start on a word boundary and BlockSize ({1}) to be a multiple of 4", startAddress, blockSizeInBytes));
            }

            StringBuilder resultBuffer = new StringBuilder();
            bool passed = true;

            if (IsTestSequentialIncluded)
            {
                passed = TestSequentialBlocks(startAddress, blockSizeInBytes, numberOfBlocks, seed, resultBuffer);
            }
            // The random pass runs only if the sequential pass passed or was switched off; a
            // failed sequential pass leaves passed false and skips it.
            if (IsTestRandomIncluded & passed)
            {
                passed = TestRandomBlocks(startAddress, blockSizeInBytes, numberOfBlocks, MaximumTestDuration,
                    seed, resultBuffer);
            }

            // The verdict is known only after both passes, so it is put in front of the detail
            // lines, each of which begins with a newline, e.g. "Failed (name)\nExpected [0x10]=0x5
            // but was 0x0".
            resultBuffer.Insert(0, string.Format("{0} ({1})", (passed ? "Passed" : "Failed"), Name));
            results = resultBuffer.ToString();
            return passed;
        }

        public bool IsTestSequentialIncluded { get; set; }
        public bool IsTestRandomIncluded { get; set; }

        /// <summary>
        /// Address must lie in [0, Size) and pass AddressMask, the count must be positive, and
        /// Address + NumberOfBytes must not exceed Size; e.g. Size 16 and Address 12 allow 4 bytes
        /// but reject 5.
        /// </summary>
        protected virtual void ValidateByteOperation(long Address, long NumberOfBytes)
        {
            if ((Address < 0) || (Address >= Size))
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter (Address=0x{0:x}). Must be 0 .. 0x{1:x}", Address, Size));
            }
            if ((Address & (~AddressMask)) != 0)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter (Address=0x{0:x}). Must start on word boundary (0x{1:x}).", Address, AddressMask));
            }
            if (NumberOfBytes <= 0)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter (NumberOfBytes={0}). Must be > 0", NumberOfBytes));
            }
            if (Address + NumberOfBytes > Size)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameters (Address=0x{0:x}, NumberOfBytes={1}). Address+NumberOfBytes must be < {2}", Address, NumberOfBytes, Size));
            }
        }

        /// <summary>
        /// Same address checks as the byte version, but the limit is the whole number of shorts
        /// left: Size 16 and Address 6 give (16 - 6) / 2 = 5, so 5 shorts pass and 6 are rejected.
        /// </summary>
        protected virtual void ValidateShortOperation(long Address, long NumberOfShorts)
        {
            if ((Address < 0) || (Address >= Size))
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter (Address=0x{0:x}). Must be 0 .. 0x{1:x}", Address, Size));
            }
            if ((Address & (~AddressMask)) != 0)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter (Address=0x{0:x}). Must start on word boundary (0x{1:x}).", Address, AddressMask));
            }
            if (NumberOfShorts <= 0)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter (NumberOfShorts={0}). Must be > 0", NumberOfShorts));
            }
            var numberOfShorts = (Size - Address) / 2;
            if (NumberOfShorts > numberOfShorts)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameters (Address=0x{0:x}, NumberOfShorts={1}). NumberOfShorts must be < {2}", Address, NumberOfShorts, numberOfShorts));
            }
        }

        /// <summary>
        /// Word version of the same checks; the limit truncates, so Size 16 and Address 6 give (16
        /// - 6) / 4 = 2 words and the last two bytes cannot be reached by a word transfer.
        /// </summary>
        protected virtual void ValidateWordOperation(long Address, long NumberOfWords)
        {
            if ((Address < 0) || (Address >= Size))
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter (Address=0x{0:x}). Must be 0 .. 0x{1:x}", Address, Size));
            }
            if ((Address & (~AddressMask)) != 0)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter (Address=0x{0:x}). Must start on word boundary (0x{1:x}).", Address, AddressMask));
            }
            if (NumberOfWords <= 0)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter (NumberOfWords={0}). Must be > 0", NumberOfWords));
            }
            var numberOfWords = (Size - Address) / 4;
            if (NumberOfWords > numberOfWords)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameters (Address=0x{0:x}, NumberOfWords={1}). NumberOfWords must be < {2}", Address, NumberOfWords, numberOfWords));
            }
        }

        /// <summary>
        /// Overloads for transfers that take a caller buffer: they run the range checks first, then
        /// require Data to be non-null, Offset non-negative, and Offset + count elements to fit in
        /// Data, counting elements of Data rather than bytes.
        /// </summary>
        protected virtual void ValidateByteOperation(long Address, long Offset, long NumberOfBytes, byte[] Data)
        {
            ValidateByteOperation(Address, NumberOfBytes);

            if (Data == null)
            {
                throw new InvalidParameterException("Invalid parameter, Data must not be null.");
            }

            if (Offset < 0)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter, Offset ({0}) must be >= 0", Offset));
            }

            if (Data.Length < Offset + NumberOfBytes)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameters, Offset ({0}) + NumberOfBytes ({1}) must be <= Data.Length ({2})", Offset, NumberOfBytes, Data.Length));
            }
        }

        protected virtual void ValidateShortOperation(long Address, long Offset, long NumberOfShorts, short[] Data)
        {
            ValidateShortOperation(Address, NumberOfShorts);

            if (Data == null)
            {
                throw new InvalidParameterException("Invalid parameter, Data must not be null.");
            }

            if (Offset < 0)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter, Offset ({0}) must be >= 0", Offset));
            }

            if (Data.Length < Offset + NumberOfShorts)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameters, Offset ({0}) + NumberOfShorts ({1}) must be <= Data.Length ({2})", Offset, NumberOfShorts, Data.Length));
            }
        }
        protected virtual void ValidateWordOperation(long Address, long Offset, long NumberOfWords, int[] Data)
        {
            ValidateWordOperation(Address, NumberOfWords);

            if (Data == null)
            {
                throw new InvalidParameterException("Invalid parameter, Data must not be null.");
            }

            if (Offset < 0)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameter, Offset ({0}) must be >= 0", Offset));
            }

            if (Data.Length < Offset + NumberOfWords)
            {
                throw new InvalidParameterException(string.Format(
                    "Invalid parameters, Offset ({0}) + NumberOfWords ({1}) must be <= Data.Length ({2})", Offset, NumberOfWords, Data.Length));
            }
        }

        /// <summary>
        /// Starts as the root logger; the test passes log Info progress at most once per second and
        /// a Debug line before each transfer.
        /// </summary>
        protected ILogger mLogger = LogManager.RootLogger;

        /// <summary>
        /// The sequential pass restarts this before each Write32 or Read32 call and records the
        /// elapsed time right after, so each reading covers exactly one block transfer.
        /// </summary>
        protected readonly Stopwatch mTimer = new Stopwatch();

        /// <summary>
        /// Seconds the random pass keeps running; static, so a change applies to every memory block
        /// in the process.
        /// </summary>
        public static double MaximumTestDuration
        {
            get { return mMaximumTestDuration; }
            set { mMaximumTestDuration = value; }
        }
        private static double mMaximumTestDuration = 5.0;

        /// <summary>
        /// Mismatch limit for the random pass, also static; the sequential pass stops at a fixed
        /// count of 10.
        /// </summary>
        public static int MaximumTestErrors
        {
            get { return mMaximumTestErrors; }
            set { mMaximumTestErrors = value; }
        }
        private static int mMaximumTestErrors = 10;

        // choose to swap parallel channels if channel is non-zero
        protected virtual void ChooseTestChannels(int channel)
        { }

        /// <summary>
        /// Expected data is regenerated, not stored: seed 0 gives a counter that runs across all
        /// blocks (2-word blocks hold 1,2 then 3,4 and so on), any other seed gives the
        /// Random(seed) sequence, which the read loop recreates from the start. Writing all blocks
        /// before reading any lets a later write that disturbs an earlier block show up. Exceptions
        /// are caught and reported in buffer as a failure.
        /// </summary>
        protected bool TestSequentialBlocks(long startAddress, int blockSizeInBytes, long numberOfBlocks, int seed, StringBuilder buffer)
        {
            try
            {
                var writeSeconds = new List<double>();
                var readSeconds = new List<double>();
                int numberOfWords = blockSizeInBytes / 4;
                var testValue = 0;
                // One block-sized buffer is reused for every write and every read, so memory use
                // does not grow with numberOfBlocks.
                var words = new int[numberOfWords];

                var randNum = new Random(seed);

                // Write Loop
                long address = 0;
                const string writeBlockNumberFormat = "TestSequentialBlocks: Write block {{0}} / {0}";
                // Templates are formatted once with the block count; the doubled braces survive as
                // {0} for the per-block value passed to LoggingEvent.
                var writeBlockNumberMessage = string.Format(writeBlockNumberFormat, numberOfBlocks);
                const string write32Format = "TestSequentialBlocks: Write32(0x{{0:x}}, 0, {0}, data)";
                var write32Message = string.Format(write32Format, numberOfWords);

                var loggingTimer = new Stopwatch();
                loggingTimer.Start();

                for (long block = 0; block < numberOfBlocks; block++)
                {
                    if (mLogger.IsLoggingEnabledFor(LogLevel.Info))
                    {
                        if (loggingTimer.ElapsedMilliseconds >= 1000)
                        {
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Info, writeBlockNumberMessage, block));
                            loggingTimer.Restart();
                        }
                    }

                    for (int word = 0; word < numberOfWords; word++)
                    {
                        testValue = (seed == 0 ? testValue + 1 : randNum.Next());
                        words[word] = testValue;
                    }
                    if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, write32Message, startAddress + address));
                    }

                    // Each entry is the time of one block's Write32, turned into MB/s later by
                    // FormatTestStatistics.
                    mTimer.Restart();
                    Write32((startAddress + address), 0, words.Length, ref words);
                    writeSeconds.Add(mTimer.Elapsed.TotalSeconds);

                    address += blockSizeInBytes;
                }

                // Read Loop (reset parameters and reuse)
                var resultCount = 0;
                var isPassed = true;
                testValue = 0;
                // Resetting the counter and recreating Random with the same seed replays exactly
                // the values the write loop produced, in the same order.
                randNum = new Random(seed);

                address = 0;
                const string readBlockNumberFormat = "TestSequentialBlocks: Read block {{0}} / {0}";
                var readBlockNumberMessage = string.Format(readBlockNumberFormat, numberOfBlocks);
                const string read32Format = "TestSequentialBlocks: Read32(0x{{0:x}}, {0}, data)";
                var read32Message = string.Format(read32Format, numberOfWords);

                for (long block = 0; block < numberOfBlocks; block++)
                {
                    if (mLogger.IsLoggingEnabledFor(LogLevel.Info))
                    {
                        if (loggingTimer.ElapsedMilliseconds >= 1000)
                        {
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Info, readBlockNumberMessage, block));
                            loggingTimer.Restart();
                        }
                    }
                    if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, read32Message, startAddress + address));
                    }

                    mTimer.Restart();
                    // The read overwrites the shared buffer, which no longer holds written data
                    // because the expected values are regenerated below.
                    Read32((startAddress + address), numberOfWords, ref words);
                    readSeconds.Add(mTimer.Elapsed.TotalSeconds);

                    for (int word = 0; word < numberOfWords; word++)
                    {
                        testValue = (seed == 0 ? testValue + 1 : randNum.Next());
                        if (testValue != words[word])
                        {
                            isPassed = false;
                            buffer.AppendFormat(
                                "\nExpected [0x{0:x}]=0x{1:x} but was 0x{2:x}",
                                startAddress + address + (4 * word), testValue, words[word]);

                            resultCount++;
                            // After 10 mismatches the inner break leaves the word loop and the
                            // check below leaves the block loop, so the read statistics cover only
                            // the blocks read so far.
                            if (resultCount >= 10)
                            {
                                break;
                            }
                        }
                    }

                    if (resultCount >= 10)
                    {
                        break;
                    }

                    address += blockSizeInBytes;
                }

                FormatTestStatistics("Write", blockSizeInBytes, writeSeconds, buffer);
                FormatTestStatistics("Read", blockSizeInBytes, readSeconds, buffer);

                return isPassed;
            }
            catch (Exception ex)
            {
                buffer.AppendFormat("\nTestSequentialBlocks failed due to exception: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Each iteration writes a random run of words shorter than a block (one word if the block
        /// has only one) at a random word index, reads it back, then re-reads the previous
        /// iteration's run if the two do not overlap, which catches writes landing in the wrong
        /// place. It loops until MaximumTestDuration seconds pass or MaximumTestErrors mismatches
        /// are logged, and ChooseTestChannels(0) runs on every exit.
        /// </summary>
        protected bool TestRandomBlocks(long startAddress, int blockSizeInBytes, long numberOfBlocks, double testDurationSeconds, int seed, StringBuilder buffer)
        {
            try
            {
                bool testPassed = true;
                var randNum = new Random(seed);

                int numberOfWords = blockSizeInBytes / 4;
                // Total words in the tested range; run start indexes are drawn from [0,
                // numberOfTotalWords).
                long numberOfTotalWords = numberOfWords * numberOfBlocks;

                // previousWords and words swap roles at the end of each iteration, so the last
                // written data stays available for re-checking without a copy; readData receives
                // every read-back.
                int[] previousWords = new int[numberOfWords];
                int[] words = new int[numberOfWords];
                int[] readData = new int[numberOfWords];
                long previousAddress = 0;
                int previousSize = 0;
                long previousWordAddress = 0;

                // Random.Next takes int bounds, so word counts beyond int range draw the address
                // from NextDouble instead, up to this limit.
                if (numberOfTotalWords >= (1L << 32))
                {
                    // The exception is caught below and reported as a failed test, not passed on
                    // to the caller.
                    throw new NotImplementedException("TestRandomBlocks: TODO CORE: handle memory with > 0x100000000 words");
                }

                var resultCount = 0;

                // duration-based test
                Stopwatch timer = new Stopwatch();
                timer.Start();

                long totalWordsWritten = 0;

                var testValue = 0;

                var loggingTimer = new Stopwatch();
                loggingTimer.Start();

                var iteration = 0;

                long endAddress;

                while (timer.Elapsed.TotalSeconds < MaximumTestDuration)
                {
                    if (mLogger.IsLoggingEnabledFor(LogLevel.Info))
                    {
                        if (loggingTimer.ElapsedMilliseconds >= 1000)
                        {
                            mLogger.LogAppend(new LoggingEvent(LogLevel.Info, "TestRandomBlocks: {0}", iteration));
                            loggingTimer.Restart();
                        }
                    }

                    // Naive algorithm: repeatedly attempt to choose random parameters for testing until conditions are met
                    int size;
                    long wordAddress;
                    do
                    {
                        // Candidates are redrawn until the run ends within the range and its byte
                        // address passes AddressMask; e.g. with 8 total words, index 6 and size 3
                        // are redrawn because 6 + 3 > 8.
                        size = randNum.Next(1, (int)numberOfWords);
                        wordAddress = numberOfTotalWords <= int.MaxValue
                            ? randNum.Next(0, (int)numberOfTotalWords)
                            : (long)(randNum.NextDouble() * numberOfTotalWords);
                        // endAddress holds the run's first byte address, startAddress + 4 *
                        // wordAddress, e.g. 0x100 + 4 * 5 = 0x114.
                        endAddress = startAddress + (4 * wordAddress);
                    } while ((size < 1) || ((size + wordAddress) > numberOfTotalWords) || ((endAddress & ~AddressMask) != 0));

                    // With seed 0 the data is a counter that starts at 0 and continues across
                    // iterations, while sizes and addresses still come from Random(0); any other
                    // seed fills each word with a fresh random value.
                    if (seed == 0)
                    {
                        for (var ii = 0; ii < size; ii++)
                        {
                            words[ii] = testValue++;
                        }
                    }
                    else
                    {
                        for (var ii = 0; ii < size; ii++)
                        {
                            words[ii] = randNum.Next();
                        }
                    }

                    // A random value is drawn every iteration for the channel choice; it also
                    // advances randNum, so the runs a seed produces depend on this call staying in
                    // place.
                    ChooseTestChannels(randNum.Next());
                    if (mLogger.IsLoggingEnabledFor(LogLevel.Debug))
                    {
                        mLogger.LogAppend(new LoggingEvent(LogLevel.Debug, string.Format("TestRandomBlocks: Write32(0x{0:x}, {1}, data)", endAddress, size)));
                    }
                    Write32(endAddress, 0, size, ref words);

                    totalWordsWritten += size;

                    Read32(endAddress, size, ref readData);

                    // The first mismatch of an iteration also logs the iteration number and both
                    // runs' parameters; the flag is shared with the previous-run check below.
                    var isFirstError = true;
                    for (var ii = 0; ii < size; ii++)
                    {
                        if (readData[ii] != words[ii])
                        {
                            testPassed = false;
                            if (isFirstError)
                            {
                                buffer.AppendFormat("\nIteration {0}", iteration);
                                buffer.AppendFormat("\nPrevious operation: Write32( 0x{0:x}, 0, 0x{1:x}, data)", previousAddress, previousSize);
                                buffer.AppendFormat("\nCurrent operation: Write32( 0x{0:x}, 0, 0x{1:x}, data)", endAddress, size);
                                isFirstError = false;
                            }
                            buffer.AppendFormat(
                                "\nExpected Current[0x{0:x}] (Mem[0x{1:x}])=0x{2:x} but was 0x{3:x}",
                                ii, endAddress + (4 * ii), words[ii], readData[ii]);

                            resultCount++;
                            if (resultCount >= MaximumTestErrors)
                            {
                                break;
                            }
                        }
                    }
                    // check previous block with its actual offset within memory
                    if ((previousSize > 0) && (resultCount < MaximumTestErrors))
                    {
                        // The half-open word ranges of the current and previous runs are disjoint
                        // when one ends at or before the other starts; an overlapping previous run
                        // was partly overwritten and cannot be compared.
                        if ((wordAddress >= previousWordAddress + previousSize) || (wordAddress + size <= previousWordAddress))
                        {
                            // only verify previous if it does not overlap current
                            Read32(previousAddress, previousSize, ref readData);

                            for (var ii = 0; ii < previousSize; ii++)
                            {
                                if (readData[ii] != previousWords[ii])
                                {
                                    testPassed = false;
                                    if (isFirstError)
                                    {
                                        buffer.AppendFormat("\nIteration {0}", iteration);
                                        buffer.AppendFormat("\nPrevious operation: Write32( 0x{0:x}, 0, 0x{1:x}, data)", previousAddress, previousSize);
                                        buffer.AppendFormat("\nCurrent operation: Write32( 0x{0:x}, 0, 0x{1:x}, data)", endAddress, size);
                                        isFirstError = false;
                                    }
                                    buffer.AppendFormat(
                                        "\nExpected Previous[0x{0:x}] (Mem[0x{1:x}])=0x{2:x} but was 0x{3:x}",
                                        ii, previousAddress + (4 * ii), previousWords[ii], readData[ii]);

                                    resultCount++;
                                    if (resultCount >= MaximumTestErrors)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Prepare for next iteration
                    var temp = previousWords;
                    // The just-written words become the previous run, and the old previous buffer
                    // is reused for the next run's data.
                    previousAddress = endAddress;
                    previousWords = words;
                    previousWordAddress = wordAddress;
                    previousSize = size;
                    words = temp;

                    if (resultCount >= MaximumTestErrors)
                    {
                        break;
                    }

                    iteration++;
                }

                // Throughput is given in units of 2^20 words; iteration counts completed
                // iterations and does not include one ended by the error limit.
                buffer.AppendFormat("\nTestRandomBlocks {0} blocks, {1:f3} MWords written.", iteration, totalWordsWritten / 1048576.0);

                return testPassed;
            }
            catch (Exception ex)
            {
                buffer.AppendFormat("\nTestRandomBlocks failed due to exception: {0}", ex.Message);
                return false;
            }
            finally
            {
                // Runs on every exit path, exceptions included, so the channel choice is always
                // set back to 0.
                ChooseTestChannels(0);
            }
        }

        protected static byte[] ConvertInt16ToByte(short[] shorts)
        {
            return ConvertInt16ToByte(shorts, shorts.Length);
        }

        /// <summary>
        /// Packs the first nShorts values at 2 bytes each in BitConverter's platform byte order; an
        /// nShorts larger than shorts.Length throws on the array access.
        /// </summary>
        protected static byte[] ConvertInt16ToByte(short[] shorts, int nShorts)
        {
            var data = new byte[2 * nShorts];

            var offset = 0;
            for (var sample = 0; sample < nShorts; sample++)
            {
                Array.Copy(BitConverter.GetBytes(shorts[sample]), 0, data, offset, 2);
                offset += 2;
            }

            return data;
        }

        protected static byte[] ConvertInt32ToByte(int[] words)
        {
            return ConvertInt32ToByte(words, words.Length);
        }

        /// <summary>
        /// Same packing for ints, 4 bytes each, so nWords = 3 gives a 12-byte array.
        /// </summary>
        protected static byte[] ConvertInt32ToByte(int[] words, int nWords)
        {
            var data = new byte[4 * nWords];

            var offset = 0;
            for (var word = 0; word < nWords; word++)
            {
                Array.Copy(BitConverter.GetBytes(words[word]), 0, data, offset, 4);
                offset += 4;
            }

            return data;
        }

        protected static short[] ConvertByteToInt16(byte[] bytes)
        {
            return ConvertByteToInt16(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads count / 2 shorts starting at byte offset; an odd count drops the last byte, e.g.
        /// count 5 yields 2 shorts.
        /// </summary>
        protected static short[] ConvertByteToInt16(byte[] bytes, int offset, int count)
        {
            var nShorts = count / 2;
            var data = new short[nShorts];

            var byteIx = offset;
            for (int sample = 0; sample < nShorts; sample++)
            {
                data[sample] = BitConverter.ToInt16(bytes, byteIx);
                byteIx += 2;
            }

            return data;
        }

        protected static int[] ConvertByteToInt32(byte[] bytes)
        {
            return ConvertByteToInt32(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads count / 4 ints from offset; count 10 yields 2 ints and the last 2 bytes are
        /// ignored.
        /// </summary>
        protected static int[] ConvertByteToInt32(byte[] bytes, int offset, int count)
        {
            var nWords = count / 4;
            var data = new int[nWords];

            var byteIx = offset;
            for (int word = 0; word < nWords; word++)
            {
                data[word] = BitConverter.ToInt32(bytes, byteIx);
                byteIx += 4;
            }

            return data;
        }

        /// <summary>
        /// Rates are megabytes per block divided by time, so the min rate comes from the longest
        /// time and the max rate from the shortest. Times of zero are skipped so no division by
        /// zero occurs, and nothing is appended when no positive time remains; e.g. a 1048576-byte
        /// block with an average of 0.01 s gives avg=100.000.
        /// </summary>
        protected static void FormatTestStatistics(string prefix, int blockSizeInBytes, List<double> elapsedTimes, StringBuilder buffer)
        {
            if (elapsedTimes.Count > 0)
            {
                double min = double.MaxValue;
                double max = double.MinValue;
                double avg = 0;
                var numberOfTimes = 0;
                foreach (var elapsedTime in elapsedTimes)
                {
                    if (elapsedTime > 0)
                    {
                        min = Math.Min(min, elapsedTime);
                        max = Math.Max(max, elapsedTime);
                        avg += elapsedTime;
                        numberOfTimes++;
                    }
                }
                if (numberOfTimes > 0)
                {
                    avg /= numberOfTimes;
                    double megabytes = blockSizeInBytes / 1048576.0;

                    buffer.AppendFormat(
                        "\n{0} Rate (MB/s)\n  avg={1:f3}\n  min={2:f3}\n  max={3:f3}",
                        prefix, megabytes / avg, megabytes / max, megabytes / min);
                }
            }
        }
    }
}
