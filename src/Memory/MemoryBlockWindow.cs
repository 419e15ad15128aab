/*
 * Reads and writes a memory region larger than a fixed-size host window by paging through it. Each
 * byte address is split into a page number and an offset inside the window. When a bit field is
 * supplied, the page is written to it, and the data then moves through the window at
 * mWindowAddress plus that offset in the window bar. Every read and write runs the same loop: the
 * first fragment runs from the starting offset to the end of the window, and each later fragment
 * starts at offset 0 of the next page and is at most one full window. ComputeByteAddresses is the
 * one place that splits addresses, and the public configure methods use it to set the page ahead
 * of an access made elsewhere. All transfers on one instance are serialized by a private lock,
 * which also guards the scratch buffers that the write paths reuse.
 */
using System;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Common.IO;

namespace Keysight.ModularInstruments.Core.Memory
{
    /// <summary>
    /// simple memory block for accessing windowed memory resources
    /// </summary>
    public class MemoryBlockWindow : AbstractMemoryBlock
    {
        protected const int SIZE_OF_SHORT = 2;
        protected const int SIZE_OF_WORD = 4;

        /// <summary>
        /// Bit field that selects the page shown through the window. It may be null, in which case
        /// every method skips the page write and uses only the in-window offset.
        /// </summary>
        private readonly IBitField mExtendedAddressBits;
        private readonly ISession mMemorySession;
        /// <summary>
        /// Bar that holds the window; it is cast to short for each session call.
        /// </summary>
        private readonly AddressSpace mWindowBar;
        /// <summary>
        /// Base address of the window inside the bar; each transfer adds the in-window byte offset
        /// to it.
        /// </summary>
        private readonly int mWindowAddress;
        private readonly int mWindowSizeInBytes;
        /// <summary>
        /// Window size in shorts and in words, taken from the byte size by integer division. For
        /// 4096 bytes these are 2048 and 1024, and any remainder is dropped.
        /// </summary>
        private readonly int mWindowSizeInShorts;
        private readonly int mWindowSizeInWords;
        /// <summary>
        /// Private lock taken by every transfer, so another call on this instance cannot change the
        /// page in the bit field before this call's data has moved. It also guards the scratch
        /// buffers below.
        /// </summary>
        private readonly object mResourceLock = new object();

        /// <summary>
        /// Scratch buffers used only by the writes when the source index is nonzero. Each grows to
        /// the largest fragment seen and is reused across calls.
        /// </summary>
        private byte[] mByteBuffer;
        private short[] mShortBuffer;
        private int[] mWordBuffer;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="sizeInBytes"></param>
        /// <param name="windowAddress"></param>
        public MemoryBlockWindow(
            string name,
            long sizeInBytes,
            IBitField extendedAddressBits,
            ISession memorySession,
            AddressSpace bar,
            int windowAddress,
            int windowSizeInBytes)
            : base(name, sizeInBytes)
        {
            mExtendedAddressBits = extendedAddressBits;
            mMemorySession = memorySession;
            mWindowBar = bar;
            mWindowAddress = windowAddress;
            mWindowSizeInBytes = windowSizeInBytes;
            mWindowSizeInShorts = windowSizeInBytes / 2;
            mWindowSizeInWords = windowSizeInBytes / 4;
        }

        /// <summary>
        /// configures the module for a read operation at the specified address
        /// </summary>
        public override void ConfigureReadOperation(long Address)
        {
            int windowOffset;
            // The window offset is thrown away here; callers that need it use the two-argument
            // overload.
            this.ConfigureReadOperation(Address, out windowOffset);
        }

        /// <summary>
        /// configures the module for a read operation at the specified address
        /// and returns the resulting window offset.
        /// </summary>
        public void ConfigureReadOperation(long Address, out int windowOffset)
        {
            // Without extended address bits no page is written, but the offset within the window
            // is the same as with them.
            int extendedAddress;
            // Splits the address into a page and an offset; with a 4096-byte window, address 5000
            // gives page 1 and offset 904.
            this.ComputeByteAddresses(Address, out extendedAddress, out windowOffset);
            if (mExtendedAddressBits != null)
            {
                // The page is set and then applied, in that order, before the caller touches the
                // window.
                this.mExtendedAddressBits.Value = extendedAddress;
                this.mExtendedAddressBits.Apply(false);
            }
        }

        /// <summary>
        /// sets extended address bits.  use carefully
        /// </summary>
        /// <param name="Address"></param>
        public override void ConfigureWriteOperation(long Address)
        {
            // Writes select the page exactly as reads do, so this reuses the read path.
            ConfigureReadOperation(Address);
        }

        /// <summary>
        /// configures the module for a write operation at the specified address
        /// </summary>
        public void ConfigureWriteOperation(long Address, out int windowOffset)
        {
            ConfigureReadOperation(Address, out windowOffset);
        }

        /// <summary>
        /// Reads NumberOfBytes starting at Address into Data, one page at a time. Data is replaced
        /// by a new array when it is null or too short, and the ref lets the caller receive that
        /// array.
        /// </summary>
        public override void Read8(long Address, long NumberOfBytes, ref byte[] Data)
        {
            lock (mResourceLock)
            {
                // Validation runs inside the lock, before any allocation or page change.
                ValidateByteOperation(Address, NumberOfBytes);
                if (Data == null || Data.Length < NumberOfBytes)
                {
                    Data = new byte[NumberOfBytes];
                }

                // calculate initial page and offset
                int page;
                int offset;
                this.ComputeByteAddresses(Address, out page, out offset);

                // process bytes in windows.  To faciliate this time keeping,
                // there is a single loop body that handles the initial and 
                // intermediate bytes.
                long remaining = NumberOfBytes;
                int destination = 0;
                // The first fragment is limited by the space left in the current window. With a
                // 4096-byte window, offset 904 and 10000 bytes requested, the fragments are 3192,
                // then 4096, then the last 2712.
                int fragment = (int)Math.Min(mWindowSizeInBytes - offset, remaining);
                while (remaining > 0)
                {
                    // update IO address register if necessary
                    if (mExtendedAddressBits != null)
                    {
                        // The page is written on every pass, including the first, because the loop
                        // moves to the next page after each fragment.
                        this.mExtendedAddressBits.Value = page;
                        this.mExtendedAddressBits.Apply(false);
                    }

                    // move data through window
                    mTimer.Start();
                    // Each fragment lands in Data at destination, so successive fragments sit back
                    // to back.
                    this.mMemorySession.MoveIn8PageAligned((short)this.mWindowBar, this.mWindowAddress + offset, fragment, Data, destination);
                    mTimer.Stop();

                    // update loop conditions
                    destination += fragment;
                    remaining -= fragment;
                    // Later fragments are a full window or whatever is left, and each starts at
                    // offset 0 of the next page.
                    fragment = remaining > mWindowSizeInBytes ? mWindowSizeInBytes : (int)remaining;
                    offset = 0;
                    page++;
                }
            }
        }

        /// <summary>
        /// Same paging as Read8, but counts, fragments and destination are in shorts while offset
        /// stays in bytes.
        /// </summary>
        public override void Read16(long Address, long NumberOfShorts, ref short[] Data)
        {
            lock (mResourceLock)
            {
                ValidateShortOperation(Address, NumberOfShorts);
                if (Data == null || Data.Length < NumberOfShorts)
                {
                    Data = new short[NumberOfShorts];
                }

                // calculate initial page and offset
                int page;
                int offset;
                this.ComputeByteAddresses(Address, out page, out offset);

                // process bytes in windows.  To faciliate this time keeping,
                // there is a single loop body that handles the initial and 
                // intermediate bytes.
                long remaining = NumberOfShorts;
                int destination = 0;
                // The offset is in bytes, so it is halved to find the shorts left in the window: a
                // 2048-short window with byte offset 904 leaves 2048 - 452 = 1596 shorts.
                int fragment = (int)Math.Min(mWindowSizeInShorts - (offset / 2), remaining);
                while (remaining > 0)
                {
                    // update IO address register if necessary
                    if (mExtendedAddressBits != null)
                    {
                        this.mExtendedAddressBits.Value = page;
                        this.mExtendedAddressBits.Apply(false);
                    }

                    // move data through window
                    mTimer.Start();
                    // The session address is a byte address, so the byte offset is added unchanged
                    // even though destination counts shorts.
                    this.mMemorySession.MoveIn16PageAligned((short)this.mWindowBar, this.mWindowAddress + offset, fragment, Data, destination);
                    mTimer.Stop();

                    // update loop conditions
                    destination += fragment;
                    remaining -= fragment;
                    fragment = remaining > mWindowSizeInShorts ? mWindowSizeInShorts : (int)remaining;
                    offset = 0;
                    page++;
                }
            }
        }

        /// <summary>
        /// Same paging as Read16, counted in 32-bit words.
        /// </summary>
        public override void Read32(long Address, long NumberOfWords, ref int[] Data)
        {
            lock (mResourceLock)
            {
                ValidateWordOperation(Address, NumberOfWords);
                if (Data == null || Data.Length < NumberOfWords)
                {
                    Data = new int[NumberOfWords];
                }

                // calculate initial page and offset
                int page;
                int offset;
                this.ComputeByteAddresses(Address, out page, out offset);

                // process bytes in windows.  To faciliate this time keeping,
                // there is a single loop body that handles the initial and 
                // intermediate bytes.
                long remaining = NumberOfWords;
                int destination = 0;
                // The byte offset is divided by 4: a 1024-word window with byte offset 904 leaves
                // 1024 - 226 = 798 words.
                int fragment = (int)Math.Min(mWindowSizeInWords - (offset / 4), remaining);
                while (remaining > 0)
                {
                    // update IO address register if necessary
                    if (mExtendedAddressBits != null)
                    {
                        this.mExtendedAddressBits.Value = page;
                        this.mExtendedAddressBits.Apply(false);
                    }

                    // move data through window
                    mTimer.Start();
                    this.mMemorySession.MoveIn32PageAligned((short)this.mWindowBar, this.mWindowAddress + offset, fragment, Data, destination);
                    mTimer.Stop();

                    // update loop conditions
                    destination += fragment;
                    remaining -= fragment;
                    fragment = remaining > mWindowSizeInWords ? mWindowSizeInWords : (int)remaining;
                    offset = 0;
                    page++;
                }
            }
        }

        /// <summary>
        /// Writes NumberOfBytes to the memory at Address, taken from Data starting at index Offset.
        /// Data itself is never reallocated.
        /// </summary>
        public override void Write8(long Address, long Offset, long NumberOfBytes, ref byte[] Data)
        {
            lock (mResourceLock)
            {
                ValidateByteOperation(Address, Offset, NumberOfBytes, Data);

                // calculate initial page and offset
                int page;
                int offset;
                this.ComputeByteAddresses(Address, out page, out offset);

                // perform data move in page sized chunks
                long remaining = NumberOfBytes;
                int source = (int)Offset;
                // Same first-fragment rule as the reads: at most the bytes left in the current
                // window.
                int fragment = (int)Math.Min(mWindowSizeInBytes - offset, remaining);
                while (remaining > 0)
                {
                    // configure register if necessary
                    if (mExtendedAddressBits != null)
                    {
                        this.mExtendedAddressBits.Value = page;
                        this.mExtendedAddressBits.Apply(false);
                    }

                    // perform memory access.  don't create internal buffer if not necessary
                    if (source == 0)
                    {
                        mTimer.Start();
                        this.mMemorySession.MoveOut8(
                            (short)this.mWindowBar, this.mWindowAddress + offset, fragment, Data);
                        mTimer.Stop();
                    }
                    else
                    {
                        // The buffer is replaced only when a fragment is larger than it, so after
                        // the first full window it is reused without allocating.
                        if (mByteBuffer == null || mByteBuffer.Length < fragment)
                        {
                            mByteBuffer = new byte[fragment];
                        }
                        Array.Copy(Data, source, mByteBuffer, 0, fragment);
                        mTimer.Start();
                        this.mMemorySession.MoveOut8(
                            (short)this.mWindowBar, this.mWindowAddress + offset, fragment, this.mByteBuffer);
                        mTimer.Stop();
                    }

                    // update loop conditions
                    source += fragment;
                    remaining -= fragment;
                    fragment = remaining > mWindowSizeInBytes ? mWindowSizeInBytes : (int)remaining;
                    offset = 0;
                    page++;
                }
            }
        }

        /// <summary>
        /// Same flow as Write8, with counts, source index and fragments in shorts and the window
        /// offset in bytes.
        /// </summary>
        public override void Write16(long Address, long Offset, long NumberOfShorts, ref short[] Data)
        {
            lock (mResourceLock)
            {
                ValidateShortOperation(Address, Offset, NumberOfShorts, Data);

                int page;
                int offset;
                long remaining = NumberOfShorts;
                int source = (int)Offset;
                ComputeByteAddresses(Address, out page, out offset);
                // The byte offset is halved to get the shorts left in the current window.
                int fragment = (int)Math.Min(mWindowSizeInShorts - (offset / 2), remaining);
                while (remaining > 0)
                {
                    if (mExtendedAddressBits != null)
                    {
                        this.mExtendedAddressBits.Value = page;
                        this.mExtendedAddressBits.Apply(false);
                    }
                    if (source == 0)
                    {
                        mTimer.Start();
                        this.mMemorySession.MoveOut16((short)this.mWindowBar, this.mWindowAddress + offset, fragment, Data);
                        mTimer.Stop();
                    }
                    else
                    {
                        // Follows the same grow-only reuse rule as the byte scratch buffer.
                        if (mShortBuffer == null || mShortBuffer.Length < fragment)
                        {
                            mShortBuffer = new short[fragment];
                        }
                        Array.Copy(Data, source, mShortBuffer, 0, fragment);
                        mTimer.Start();
                        this.mMemorySession.MoveOut16((short)this.mWindowBar, this.mWindowAddress + offset, fragment, this.mShortBuffer);
                        mTimer.Stop();
                    }
                    source += fragment;
                    remaining -= fragment;
                    fragment = remaining > mWindowSizeInShorts ? mWindowSizeInShorts : (int)remaining;
                    offset = 0;
                    page++;
                }
            }
        }

        /// <summary>
        /// Same flow as Write16, counted in 32-bit words.
        /// </summary>
        public override void Write32(long Address, long Offset, long NumberOfWords, ref int[] Data)
        {
            lock (mResourceLock)
            {
                ValidateWordOperation(Address, Offset, NumberOfWords, Data);

                int page;
                int offset;
                long remaining = NumberOfWords;
                int source = (int)Offset;
                ComputeByteAddresses(Address, out page, out offset);
                // The byte offset is divided by 4 to get the words left in the current window.
                int fragment = (int)Math.Min(mWindowSizeInWords - (offset / 4), remaining);
                while (remaining > 0)
                {
                    if (mExtendedAddressBits != null)
                    {
                        mExtendedAddressBits.Value = page;
                        mExtendedAddressBits.Apply(false);
                    }
                    if (source == 0)
                    {
                        mTimer.Start();
                        this.mMemorySession.MoveOut32((short)this.mWindowBar, this.mWindowAddress + offset, fragment, Data);
                        mTimer.Stop();
                    }
                    else
                    {
                        if (mWordBuffer == null || mWordBuffer.Length < fragment)
                        {
                            mWordBuffer = new int[fragment];
                        }
                        Array.Copy(Data, source, mWordBuffer, 0, fragment);
                        mTimer.Start();
                        this.mMemorySession.MoveOut32((short)this.mWindowBar, this.mWindowAddress + offset, fragment, this.mWordBuffer);
                        mTimer.Stop();
                    }
                    source += fragment;
                    remaining -= fragment;
                    fragment = remaining > mWindowSizeInWords ? mWindowSizeInWords : (int)remaining;
                    offset = 0;
                    page++;
                }
            }
        }

        /// <summary>
        /// session class used to access windowed memory element
        /// </summary>
        public ISession Session
        {
            get
            {
                return mMemorySession;
            }
        }

        /// <summary>
        /// address space used to access windowed memory element
        /// </summary>
        public AddressSpace AddressSpace
        {
            get
            {
                return mWindowBar;
            }
        }

        /// <summary>
        /// base address for windowed memory element
        /// </summary>
        public int WindowAddress
        {
            get
            {
                return mWindowAddress;
            }
        }

        /// <summary>
        /// size of window in bytes
        /// </summary>
        public long WindowSize
        {
            // Returns the size in bytes, not the short or word counts used by the 16- and 32-bit
            // paths.
            get
            {
                return mWindowSizeInBytes;
            }
        }

        /// <summary>
        /// computes the page and offset for the specified address
        /// </summary>
        protected virtual void ComputeByteAddresses(long address, out int extendedAddress, out int windowOffset)
        {
            // Integer division gives the page, and the remainder gives the in-window offset. The
            // window size must be nonzero or the division throws. Every loop and configure method
            // here goes through this virtual method.
            extendedAddress = (int)(address / mWindowSizeInBytes);
            windowOffset = (int)(address - (extendedAddress * mWindowSizeInBytes));
        }
    }
}
