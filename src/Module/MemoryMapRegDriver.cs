using System;
using System.Threading;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Module
{
	/// <summary>
	/// Class for drivers registers mapped to memory locations.
	/// The Out methods write drivers registers, which contain all the tasks common to drivers when writing to drivers registers.
	/// The In methods read the drivers registers values, including the time spent before a read operation.
	/// This class could be used as base class for module drivers.
	/// </summary>
	public class MemoryMapRegDriver : IRegDriver {
		private const int VI_ATTR_TMO_VALUE = 0x3FFF001A;
		private const int VI_ATTR_PXI_MEM_TYPE_BAR0 = 0x3FFF0211;
		private const int VI_ATTR_PXI_MEM_BASE_BAR0 = 0x3FFF0221;
		private const int VI_ATTR_PXI_MEM_SIZE_BAR0 = 0x3FFF0231;

		private static bool mUseWriteDelay = false;
		private static double mWriteDelay = 0.0;
		private int mBarOffsetBlockReadStart = 0;
		private short mAddressSpace;
		private short mMemoryMappedAddressSpace;
		private ISession mActiveSession;

		private long mMemoryMap = 0L;

		private readonly ILogger mLogger = Keysight.ModularInstruments.Core.Utility.Log.LogManager.RootLogger;

		#region Private variables
		/// <summary>
		/// Constructor for a memory mapped access.
		/// </summary>
		/// <param name="sessionArray">VISA sessions to the instrument, one per bar</param>
		public MemoryMapRegDriver(ISession[] sessionArray)
			: this(sessionArray, AddressSpace.BAR02) {
		}

		/// <summary>
		/// Constructor for a memory mapped access.
		/// </summary>
		/// <param name="sessionArray">VISA sessions to the instrument, one per bar</param>
		/// <param name="space">the address space used to read and write registers</param>
		public MemoryMapRegDriver(ISession[] sessionArray, AddressSpace space) {
			Resource = new Mutex();
			Sessions = sessionArray;
			AddressSpace = space;
		}
		#endregion Private variables


		#region Public properties
		/// <summary>
		/// A shared object for a whole module that thread can use for gaining exclusive access to module while performing sequential register access
		/// </summary>
		public Mutex Resource {
			get;
			private set;
		}

		/// <summary>
		/// VISA session to the EXA SpecAn
		/// </summary>
		public ISession[] Sessions {
			get;
			set;
		}

		/// <summary>
		/// VISA session to a specific bar
		/// </summary>
		public ISession Session(AddressSpace bar) {
			// Sessions holds one entry per BAR starting at BAR02, so BAR02 maps to index 0 and
			// each later BAR to the next index. A BAR below BAR02 or past the end of the array
			// throws IndexOutOfRangeException.
			return Sessions[(int)bar - (int)AddressSpace.BAR02];
		}

		/// <summary>
		/// VISA session to the EXA SpecAn for the currently selected BAR
		/// </summary>
		public ISession ActiveSession {
			get {
				return mActiveSession;
			}
		}

		/// <summary>Address space currently used to read and write registers.</summary>
		public AddressSpace AddressSpace {
			get {
				return (AddressSpace)mAddressSpace;
			}
			set {
				// The same BAR02-relative index picks both the session and the per-BAR attribute,
				// because the BAR0 attribute ids are spaced by one per BAR.
				int index = (int)value - (int)AddressSpace.BAR02;

				// mAddressSpace is changed before the session lookup, so if the index is out of
				// range the address space is already updated while mActiveSession still points at
				// the old session.
				mAddressSpace = (short)value;
				mActiveSession = Sessions[index];

				// Each attribute id is its BAR0 id plus the index. For example the base-address id
				// for the second session is 0x3FFF0221 + 1 = 0x3FFF0222.
				InternalBAR = mActiveSession.GetSessionAttribute(VI_ATTR_PXI_MEM_BASE_BAR0 + index);

				int type = mActiveSession.GetSessionAttribute(VI_ATTR_PXI_MEM_TYPE_BAR0 + index);
				int size = mActiveSession.GetSessionAttribute(VI_ATTR_PXI_MEM_SIZE_BAR0 + index);

				mLogger.LogAppend(new LoggingEvent(LogLevel.Info, string.Format("AddressSpace: {0}, base: 0x{1:x8}, type: {2}, size: {3}",
					value, InternalBAR, type, size)));

				// Only the first address space ever set is mapped. Later changes to AddressSpace
				// keep that mapping, and accesses to any other space go through the bus-I/O path
				// instead of the pointer.
				if (mMemoryMap == 0) {
					IntPtr ptr;
					// The whole reported size of the BAR is mapped from offset 0, so mMemoryMap +
					// barOffset is valid only for offsets below that size.
					mActiveSession.MapAddress(mAddressSpace, 0, size, 0, IntPtr.Zero, out ptr);
					mMemoryMap = (long)ptr;
					// mMemoryMappedAddressSpace records which space owns the pointer. The read and
					// write methods compare against it to choose between Peek/Poke and In/Out.
					mMemoryMappedAddressSpace = mAddressSpace;
				}
			}
		}

		/// <summary>Internal Bar address of the current mapped bar. </summary>
		public int InternalBAR {
			get;
			protected set;
		}

		/// <summary>
		/// True if this is a recording session, false otherwise.
		/// </summary>
		public bool IsRecordingSession {
			get {
				return false;
			}
		}
		#endregion Public properties


		/// <summary>
		/// Uninitialize the interface and release the assigned activities.
		/// If we only mapped the memory space, unmap it.
		/// </summary>
		public void Close() {
			try {
				if (mMemoryMap != 0) {
					// The unmap goes through the session of the space that was mapped, not through
					// the current active session, because AddressSpace may have been changed since
					// the mapping was made.
					ISession session = this.Session((AddressSpace)mMemoryMappedAddressSpace);
					if (null != session) {
						session.UnmapAddress();
					}
					// Clearing the pointer makes repeated calls to Close do nothing, and lets a
					// later AddressSpace assignment map again. If the unmap throws, this line is
					// skipped, the pointer stays set and the error is only logged.
					mMemoryMap = 0;
				}
			}
			catch (Exception ex) {
				mLogger.LogAppend(new LoggingEvent(LogLevel.Error, ex.Message));
			}
		}

		/// <summary>
		/// Begin buffered recording of driver action.
		/// No-op in memory-mapped drivers.
		/// </summary>
		public virtual void BeginBuffering() {
		}
		/// <summary>
		/// End buffered recording of driver action.
		/// No-op in memory-mapped drivers.
		/// </summary>
		public virtual void EndBuffering() {
		}

		/// <summary>Optional delay to insert before each register write.</summary>
		/// <value>Seconds</value>
		public static double WriteDelay {
			get {
				return mWriteDelay;
			}
			set {
				mWriteDelay = value;
				// Only a positive delay turns the spin delay on. Zero or a negative value disables
				// it, and the stored value is still returned by the getter.
				mUseWriteDelay = (value > 0);
			}
		}
		#region Driver access(write) method

		/// <summary>
		/// Writes a value to a specific memory location at the specified offset between the address space
		/// base address and the register address. The local assigned address space is used.
		/// All methods of this driver writing to memory locations, must use this method for writing.
		/// The delay of the object set by register.WriteDelay in [ms] (set by the register) is
		/// performaed before writing to the register address.
		/// </summary>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <param name="value">The value to be written.</param>
		public virtual void RegWrite(int barOffset, int value) {
			// The delay is static, so it applies to every driver instance in the process. It runs
			// before the write, never after.
			if (mUseWriteDelay) {
				Utility.Timer.SpinDelay(mWriteDelay);
			}
			// When the current space is the mapped one, the write is a direct pointer store.
			// Otherwise it goes through a VISA bus write on the same active session.
			if (mAddressSpace == mMemoryMappedAddressSpace) {
				mActiveSession.Poke32((IntPtr)(mMemoryMap + barOffset), value);
			}
			else {
				mActiveSession.Out32(mAddressSpace, barOffset, value);
			}
		}

		/// <summary>
		/// Writes a 64-bit (quad) value to a specific memory location at the specified offset between the address space
		/// base address and the register address. The local assigned adress space is used.
		/// All methods of this driver writing to memory locations, must use this method for writing.
		/// The delay of the object set by register.WriteDelay in [ms] (set by the register) is
		/// performaed before writing to the register address.
		/// </summary>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <param name="value">The value to be written.</param>
		public virtual void RegWrite(int barOffset, long value) {
			if (mUseWriteDelay) {
				Utility.Timer.SpinDelay(mWriteDelay);
			}
			if (mAddressSpace == mMemoryMappedAddressSpace) {
				mActiveSession.Poke64((IntPtr)(mMemoryMap + barOffset), value);
			}
			else {
				mActiveSession.Out64(mAddressSpace, barOffset, value);
			}
		}

		/// <summary>
		/// Writes a value to a specific memory location at the specified offset between the address space
		/// base address and the register address. The address space in the parameters is used for writing.
		/// The register must define with which barBaseAddress (2, 4, 8) the offset has to be calculated.
		/// The delay of the object set by register.WriteDelay in [ms] (set by the register) is performaed
		/// before writing to the register address.
		/// </summary>
		/// <remarks>
		/// The address space has to be checked against the local address space.
		/// </remarks>
		/// <param name="space">Address space used for writing.</param>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <param name="value">The value to be written.</param>
		public virtual void RegWrite(AddressSpace space, int barOffset, int value) {
			if (mUseWriteDelay) {
				Utility.Timer.SpinDelay(mWriteDelay);
			}
			// The mapped pointer is used whenever the requested space is the mapped one, even if a
			// different space is currently active. The bus-I/O branch also uses the active
			// session, not Session(space).
			if (space == (AddressSpace)mMemoryMappedAddressSpace) {
				mActiveSession.Poke32((IntPtr)(mMemoryMap + barOffset), value);
			}
			else {
				mActiveSession.Out32((short)space, barOffset, value);
			}
		}

		/// <summary>
		/// Writes a 64-bit value to a specific memory location at the specified offset between the address space
		/// base address and the register address. The address space in the parameters is used for writing.
		/// The register must define with which barBaseAddress (2, 4, 8) the offset has to be calculated.
		/// The delay of the object set by register.WriteDelay in [ms] (set by the register) is performaed
		/// before writing to the register address.
		/// </summary>
		/// <remarks>
		/// The address space has to be checked against the local address space.
		/// </remarks>
		/// <param name="space">Address space used for writing.</param>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <param name="value">The value to be written.</param>
		public virtual void RegWrite(AddressSpace space, int barOffset, long value) {
			if (mUseWriteDelay) {
				Utility.Timer.SpinDelay(mWriteDelay);
			}
			if (space == (AddressSpace)mMemoryMappedAddressSpace) {
				mActiveSession.Poke64((IntPtr)(mMemoryMap + barOffset), value);
			}
			else {
				mActiveSession.Out64((short)space, barOffset, value);
			}
		}
		#endregion Driver access(write) method


		#region Driver access(read) method

		/// <summary>
		/// Reads a 32-bit value from a specific memory location at the specified
		/// offset between the address space base address and the register address.
		/// The local assigned address space is used. All methods of this driver reading from
		/// memory locations, must use this method for reading.
		/// </summary>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <returns>The read 32-bit value.</returns>
		public virtual int RegRead(int barOffset) {
			// Reads follow the same rule as writes: a pointer load for the mapped space, and a
			// VISA bus read for any other space.
			if (mAddressSpace == mMemoryMappedAddressSpace) {
				return mActiveSession.Peek32((IntPtr)(mMemoryMap + barOffset));
			}
			else {
				return mActiveSession.In32(mAddressSpace, barOffset);
			}
		}

		/// <summary>
		/// Reads a 64-bit (quad) value from a specific memory location at the specified
		/// offset between the address space base address and the register address.
		/// The local assigned adress space is used. All methods of this driver reading from
		/// memory locations, must use this method for reading.
		/// </summary>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <returns>The read 64-bit value.</returns>
		public virtual long RegRead64(int barOffset) {
			if (mAddressSpace == mMemoryMappedAddressSpace) {
				return mActiveSession.Peek64((IntPtr)(mMemoryMap + barOffset));
			}
			else {
				return mActiveSession.In64(mAddressSpace, barOffset);
			}
		}
		/// <summary>
		/// Reads a 32-bit value from a specific memory location at the specified offset
		/// between the address space base address and the register ddress.
		/// The address space in the parameters is used for reading.
		/// The register must define with which barBaseAddress (2, 4, 8) the offset
		/// has to be calculated.
		/// IF the register is a pipeline register, the time gap must be defines with
		/// which the bus should perform the access.
		/// </summary>
		/// <remarks>
		/// The address space has to be checked against the local address space.
		/// The bus timing must be set to the max value in case the register is a pipeline register.
		/// The Min/Max calcture has to be performed for better performance here.
		/// </remarks>
		/// <param name="space">Address space used for reading.</param>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <returns>The read 32-bit value.</returns>
		public virtual int RegRead(AddressSpace space, int barOffset) {
			// As with RegWrite(space, ...), the bus read goes through the active session with the
			// space passed explicitly.
			if (space == (AddressSpace)mMemoryMappedAddressSpace) {
				return mActiveSession.Peek32((IntPtr)(mMemoryMap + barOffset));
			}
			else {
				return mActiveSession.In32((short)space, barOffset);
			}
		}

		/// <summary>
		/// Reads a 64-bit value from a specific memory location at the specified offset
		/// between the address space base address and the register ddress.
		/// The address space in the parameters is used for reading.
		/// The register must define with which barBaseAddress (2, 4, 8) the offset
		/// has to be calculated.
		/// IF the register is a pipeline register, the time gap must be defines with
		/// which the bus should perform the access.
		/// </summary>
		/// <remarks>
		/// The address space has to be checked against the local address space.
		/// The bus timing must be set to the max value in case the register is a pipeline register.
		/// The Min/Max calcture has to be performed for better performance here.
		/// </remarks>
		/// <param name="space">Address space used for reading.</param>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <returns>The read 64-bit value.</returns>
		public virtual long RegRead64(AddressSpace space, int barOffset) {
			if (space == (AddressSpace)mMemoryMappedAddressSpace) {
				return mActiveSession.Peek64((IntPtr)(mMemoryMap + barOffset));
			}
			else {
				return mActiveSession.In64((short)space, barOffset);
			}
		}
		#endregion Driver access(read) method


		#region Driver access(array) method
		/// <summary>
		/// Write an 8-bit array to a specific memory location at the specified offset between the address space base address and the register address.
		/// The local assigned address space is used. All methods of this driver writing to memory locations, must use this method for writing.
		/// </summary>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <param name="data8">Data array</param>
		public virtual void ArrayWrite(int barOffset, byte[] data8) {
			this.ArrayWrite(barOffset, data8, 0, data8.Length);
		}

		/// <summary>
		/// Write an 32-bit array to a specific memory location at the specified offset between the address space base address and the register address.
		/// The local assigned address space is used. All methods of this driver writing to memory locations, must use this method for writing.
		/// </summary>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <param name="data32">Data array</param>
		public virtual void ArrayWrite(int barOffset, int[] data32) {
			// The whole array is written in one block move to the current space. Only the MoveOut
			// calls use the bus path, even for the mapped space.
			mActiveSession.MoveOut32(mAddressSpace, barOffset, data32.Length, data32);
		}

		/// <summary>
		/// Write an 8-bit array to a specific memory location at the specified offset between the address space base address and the register address.
		/// The address space in the parameters is used for writing.
		/// </summary>
		/// <param name="bar">Address space used for writing.</param>
		public virtual void ArrayWrite(AddressSpace bar, int barOffset, byte[] data8, int startIndex, int numBytes) {
			int num32Bits;
			// The byte count is rounded up to whole 32-bit words. For example 6 bytes become 2
			// words, and the 2 pad bytes are left as zero.
			int[] temp = this.Get32BitArray(numBytes, out num32Bits);
			// numBytes is taken from startIndex in data8. startIndex + numBytes must not exceed
			// data8.Length, or BlockCopy throws.
			Buffer.BlockCopy(data8, startIndex, temp, 0, numBytes);
			Session(bar).MoveOut32((short)bar, barOffset, (int)num32Bits, temp);
		}

		/// <summary>
		/// Write an 32-bit array to a specific memory location at the specified offset between the address space base address and the register address.
		/// The address space in the parameters is used for writing.
		/// </summary>
		/// <param name="bar">Address space used for writing.</param>
		public virtual void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length) {
			Session(bar).MoveOut32((short)bar, barOffset, length, data32);
		}

		/// <summary>
		/// Write an 32-bit array to a specific memory location at the specified offset between the address space base address and the register address.
		/// The address space in the parameters is used for writing.
		/// </summary>
		/// <param name="bar">Address space used for writing.</param>
		/// <remarks>
		/// If the data is larger then the bar, we need to break each register apart into "Scoped_Register_Name_0" and
		/// "Scoped_Register_Name_1", so that we can properly calculate the offset of each "sub register" within the 
		/// register.
		/// </remarks>
		public virtual void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length, int offset) {
			// BARs other than BAR02 are written with the page-aligned move, and BAR02 with the
			// plain move.
			if (offset == 0) {
				if (bar != AddressSpace.BAR02) {
					Session(bar).MoveOut32PageAligned((short)bar, barOffset, length, data32);
				} else {
					Session(bar).MoveOut32((short)bar, barOffset, length, data32);
				}
			} else {
				// A nonzero offset is a word index into data32. The slice is copied into a new
				// array because the move call starts at element 0. For example offset 3 with
				// length 2 copies bytes 12 to 19.
				int[] dataCopy = new int[length];
				Buffer.BlockCopy(data32, (offset * 4), dataCopy, 0, (length * 4));
				if (bar != AddressSpace.BAR02) {
					Session(bar).MoveOut32PageAligned((short)bar, barOffset, length, dataCopy);
				} else {
					Session(bar).MoveOut32((short)bar, barOffset, length, dataCopy);
				}
			}
		}

		/// <summary>
		/// Performs a high-speed write of the given data buffer to the FIFO on the specified bar.
		/// Note that if the number of words to write is less than or equal to 0x1ff8, the data
		/// transfer will be achieved using a 1-operation PIO write (this is a limit of M9330's firmware).
		/// The assumption is that the offset in the data buffer is 0.
		/// </summary>
		/// <param name="PxiBar">The PXI bar number.</param>
		/// <param name="data32">The data buffer.</param>
		public virtual void FifoWrite(AddressSpace PxiBar, int[] data32) {
			this.FifoWrite(PxiBar, data32, data32.Length);
		}

		/// <summary>
		/// Performs a high-speed write of the given data buffer to the FIFO on the specified bar.
		/// Note that if the number of words to write is less than or equal to 0x1ff8, the data
		/// transfer will be achieved using a 1-operation PIO write (this is a limit of M9330's firmware).
		/// The assumption is that the offset in the data buffer is 0.
		/// </summary>
		/// <param name="PxiBar">The PXI bar number.</param>
		/// <param name="data32">The data buffer.</param>
		/// <param name="length">The length to be transferred.</param>
		public virtual void FifoWrite(AddressSpace PxiBar, int[] data32, int length) {
			// The FIFO write always starts at BAR offset 0 and uses the page-aligned move.
			Session(PxiBar).MoveOut32PageAligned((short)PxiBar, 0, length, data32);
		}

		/// <summary>
		/// Write an 32-bit array to a specific memory location at the specified offset between the address space base address and the register address.
		/// The local assigned address space is used. All methods of this driver writing to memory locations, must use this method for writing.
		/// </summary>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <param name="data32">Data array</param>
		/// <param name="length">The number of 32-bit data words to write</param>
		public virtual void ArrayWrite(int barOffset, int[] data32, int length) {
			mActiveSession.MoveOut32(mAddressSpace, barOffset, length, data32);
		}
		/// <summary>
		/// Sets the Visa timeout to default timeout value, which is 2000 milliseconds.
		/// </summary>
		public void VisaTimeOutDefault() {
			VisaTimeOut(2000);
		}
		/// <summary>
		/// Sets the Visa timeout to specified value.
		/// </summary>
		public void VisaTimeOut(int msTimeout) {
			mActiveSession.SetSessionAttribute(VI_ATTR_TMO_VALUE, msTimeout);
		}
		/// <summary>
		/// Sets the Visa timeout to default timeout value, which is 2000 milliseconds.
		/// </summary>
		public void VisaTimeOutDefault(AddressSpace bar) {
			VisaTimeOut(bar, 2000);
		}
		/// <summary>
		/// Sets the Visa timeout to specified value.
		/// </summary>
		public void VisaTimeOut(AddressSpace bar, int msTimeout) {
			Session(bar).SetSessionAttribute(VI_ATTR_TMO_VALUE, msTimeout);
		}

		/// <summary>
		/// Write an 32-bit array to a specific memory location at the specified offset between the address space base address and the register address.
		/// The local assigned address space is used. All methods of this driver writing to memory locations, must use this method for writing.
		/// The offset is relative to start of the data buffer, not the offset of the intended register.
		/// </summary>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		/// <param name="data32">Data array</param>
		/// <param name="length">The number of 32-bit data words to write</param>
		/// <param name="offset">The storage offset in words</param>
		public virtual void ArrayWrite(int barOffset, int[] data32, int length, int offset) {
			if (offset == 0) {
				mActiveSession.MoveOut32(mAddressSpace, barOffset, length, data32);
			} else {
				int[] dataCopy = new int[length];
				// offset and length are counted in words, and BlockCopy counts bytes, hence the
				// factor of 4.
				Buffer.BlockCopy(data32, (offset * 4), dataCopy, 0, (length * 4));
				mActiveSession.MoveOut32(mAddressSpace, barOffset, length, dataCopy);
			}
		}


		/// <summary>
		/// Write an 8-bit array to a specific memory location at the specified offset between the address space base address and the register address.
		/// The local assigned address space is used. All methods of this driver writing to memory locations, must use this method for writing.
		/// </summary>
		/// <param name="barOffset">Offset value of the register address to the address space base address.</param>
		public virtual void ArrayWrite(int barOffset, byte[] data8, int startIndex, int numBytes) {
			int num32Bits;
			int[] temp = this.Get32BitArray(numBytes, out num32Bits);
			Buffer.BlockCopy(data8, startIndex, temp, 0, numBytes);
			mActiveSession.MoveOut32(mAddressSpace, barOffset, num32Bits, temp);
		}


		/// <summary>
		/// The read is rounded up to whole words, and only numBytes of them are copied back, so the
		/// pad bytes are dropped.
		/// </summary>
		public virtual void ArrayRead(int barOffset, ref byte[] data8, int startIndex, int numBytes) {
			int num32BitWords = this.BytesTo32BitWords(numBytes);
			int[] tempBuffer = mActiveSession.MoveIn32(mAddressSpace, barOffset, num32BitWords);
			Buffer.BlockCopy(tempBuffer, 0, data8, startIndex, numBytes);
		}
		public virtual void ArrayRead(int barOffset, ref int[] data32, int startIndex, int numWords) {
			int[] tempBuffer = mActiveSession.MoveIn32(mAddressSpace, barOffset, numWords);
			Array.Copy(tempBuffer, 0, data32, startIndex, numWords);
		}
		public virtual void ArrayRead(AddressSpace bar, int barOffset, ref byte[] data8, int startIndex, int numBytes) {
			int num32Bits = this.BytesTo32BitWords(numBytes);
			int[] tempBuffer = Session(bar).MoveIn32((short)bar, barOffset, num32Bits);
			Buffer.BlockCopy(tempBuffer, 0, data8, startIndex, numBytes);
		}

		public virtual byte[] ArrayRead8(int barOffset, int numBytes) {
			int num32BitWords = this.BytesTo32BitWords(numBytes);
			int[] tempBuffer = mActiveSession.MoveIn32(mAddressSpace, barOffset, num32BitWords);
			byte[] data8 = new byte[numBytes];
			Buffer.BlockCopy(tempBuffer, 0, data8, 0, numBytes);

			return data8;
		}
		public virtual byte[] ArrayRead8(AddressSpace bar, int barOffset, int numBytes) {
			int num32BitWords = this.BytesTo32BitWords(numBytes);
			int[] tempBuffer = Session(bar).MoveIn32((short)bar, barOffset, num32BitWords);
			byte[] data8 = new byte[numBytes];
			Buffer.BlockCopy(tempBuffer, 0, data8, 0, numBytes);

			return data8;
		}
		public virtual int[] ArrayRead32(int barOffset, int num32BitWords) {

			return mActiveSession.MoveIn32(mAddressSpace, barOffset, num32BitWords);
		}
		public virtual int[] ArrayRead32(AddressSpace bar, int barOffset, int num32BitWords) {

			return Session(bar).MoveIn32((short)bar, barOffset, num32BitWords);
		}

		public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data) {

			Session(bar).MoveIn32PageAligned((short)bar, barOffset, length, data, 0);
		}
		public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data, int offset) {
			if (offset == 0) {
				this.ReadFifo(bar, barOffset, length, data);
			}
			else {
				// The FIFO is read into a scratch array and then copied in. The offset is a word
				// index and is scaled by 4 for BlockCopy, which counts bytes, as is length.
				int[] data2 = new int[length];
				this.ReadFifo(bar, barOffset, length, data2);
				Buffer.BlockCopy(data2, 0, data, offset * 4, length * 4);
			}
		}

		public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, byte[] data) {

			Session(bar).MoveIn8PageAligned((short)bar, barOffset, length, data, 0);
		}
		public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, byte[] data, int offset) {
			if (offset == 0) {
				this.ReadFifo(bar, barOffset, length, data);
			}
			else {
				byte[] data2 = new byte[length];
				this.ReadFifo(bar, barOffset, length, data2);
				Buffer.BlockCopy(data2, 0, data, offset, length);
			}
		}

		#endregion Driver access(array) method


		#region Driver access-register block method
		/// <summary>
		/// Bug fixes schedule now recommends avoiding usage of this function, since it could cause many
		/// unnecessary readouts of registers in Read and Write calls.  If someone wants to update the register
		/// cache, he should update the cache manually.
		/// </summary>
		public virtual void RegRefresh(IRegister[] regArray) {
			// endIndex is inclusive. For an empty array it becomes -1, so the loop does not run
			// and nothing is read.
			RegRefresh(regArray, 0, regArray.Length - 1);
		}

		/// <summary>
		/// Bug fixes schedule now recommends avoiding usage of this function, since it could cause many
		/// unnecessary readouts of registers in Read and Write calls.  If someone wants to update the register
		/// cache, he should update the cache manually.
		/// </summary>
		public virtual void RegRefresh(IRegister[] regArray, int firstIndex, int endIndex) {
			int countInBytes = 0;
			int regArrayStartIndex = 0;
			// -999 cannot equal a real offset, so the first eligible register always starts a new
			// block.
			int prevBarOffset = -999;
			int numRegisters = 0;

			for (int regIndex = firstIndex; regIndex <= endIndex; regIndex++) {
				IRegister register = regArray[regIndex];

				// Null, non-memory-mapped and write-only registers are skipped without ending the
				// current block. The block is split only when the next register is not contiguous.
				if (register != null && register.IsMemoryMapped && !register.IsWriteOnly) {
					int barOffset = register.Offset;
					int sizeInBytes = register.SizeInBytes;

					// prevBarOffset holds the end of the previous register, so registers merge
					// only when each one begins exactly where the last ended. For example a 4-byte
					// register at 0x10 followed by an 8-byte one at 0x14 gives one 12-byte read at
					// 0x10.
					if (barOffset != prevBarOffset) {
						if (countInBytes > 0) {
							this.RegRefresh(regArray, regArrayStartIndex, numRegisters, this.mBarOffsetBlockReadStart, countInBytes);
						}
						// The block start is kept in a field rather than a local, so concurrent
						// refreshes on the same driver share it. Callers are expected to hold
						// Resource.
						mBarOffsetBlockReadStart = barOffset;
						regArrayStartIndex = regIndex;
						countInBytes = sizeInBytes;
						numRegisters = 1;
					} else {
						countInBytes = countInBytes + sizeInBytes;
						numRegisters = regIndex - regArrayStartIndex + 1;
					}
					// This is set only for eligible registers. A skipped register neither ends nor
					// extends the block, but it is still counted in numRegisters' span when the
					// block is unpacked.
					prevBarOffset = barOffset + sizeInBytes;
				}
			}
			if (countInBytes > 0) {
				// This flushes the last open block after the loop, since a block is otherwise read
				// only when the next one starts.
				this.RegRefresh(regArray, regArrayStartIndex, numRegisters, this.mBarOffsetBlockReadStart, countInBytes);
			}
		}
		#endregion Driver access-register block method

		#region private method
		private int[] Get32BitArray(int sizeInBytes, out int num32BitWords) {
			num32BitWords = sizeInBytes / 4;
			if ((sizeInBytes % 4) != 0) num32BitWords = num32BitWords + 1;
			int[] temp32 = new int[num32BitWords];
			// A new int[] is already zero-filled, so the last padding word is zero even without
			// this line. A numBytes of 0 gives length 0, and nothing is indexed.
			if (num32BitWords > 0) temp32[num32BitWords - 1] = 0;
			return temp32;
		}

		private int BytesTo32BitWords(int numBytes) {
			// Ceiling division by 4. For example 9 bytes give 3 words.
			int num32BitWords = numBytes / 4;
			if ((numBytes % 4) != 0) num32BitWords++;
			return num32BitWords;
		}

		/// <summary>
		/// Bug fixes schedule now recommends avoiding usage of this function, since it could cause many
		/// unnecessary readouts of registers in Read and Write calls.  If someone wants to update the register
		/// cache, he should update the cache manually.
		/// </summary>
		/// <remarks>
		/// WARNING: This function provides the absolute minimum updates of only the requirested
		/// registers in the register array. If the register values in RAM require invalidation
		/// or if you are using this for any other purpose, please use the older
		/// RegRefresh(IRegister[] regArray, bool RegUpdAll) method of the register driver.
		/// </remarks>
		private void RegRefresh(IRegister[] regArray, int regArrayStartIndex, int numRegisters, int barOffset, int countInBytes) {

			if (mLogger.IsLoggingEnabledFor(LogLevel.Fine)) {
				String addHexStr = String.Format("0x{0:X}", countInBytes);
				mLogger.LogAppend(new LoggingEvent(LogLevel.Fine, string.Format("READ Array(8+):    Bytes: {0,4} | {1,18}  0x{2:X4}", countInBytes, addHexStr, barOffset)));
			}

			byte[] buf = this.ArrayRead8(barOffset, countInBytes);

			if (mLogger.IsLoggingEnabledFor(LogLevel.Fine)) {
				if (mLogger.IsLoggingEnabledFor(LogLevel.Finest)) {
					Buffer32.LogBuffer8("Read Array8[]=", buf, 0, countInBytes);
				}
				mLogger.LogAppend(new LoggingEvent(LogLevel.Fine, string.Format("READ Array(8-)")));
			}

			int localCountInBytes = countInBytes;

			int[] storeValue32 = new int[1];
			long[] storeValue64 = new long[1];

			// The span covers regArrayStartIndex through numRegisters entries. Entries skipped
			// during block building can fall inside it, and the bounds checks below keep them from
			// reading outside buf.
			int endIndex = regArrayStartIndex + numRegisters;
			for (int i = regArrayStartIndex; i < endIndex; i++) {
				IRegister reg = regArray[i];
				// Null, non-memory-mapped and write-only entries in the span are skipped.
				if (reg != null && reg.IsMemoryMapped && !reg.IsWriteOnly) {
					int regStart = reg.Offset - barOffset;

					switch (reg.SizeInBytes) {
						case 4:
							// A register is updated only if it lies entirely inside the bytes just
							// read. Partially covered registers keep their cached value.
							if ((regStart >= 0) && (regStart + 4) <= localCountInBytes) {
								System.Buffer.BlockCopy(buf, regStart, storeValue32, 0, 4);
								reg.UpdateRegVal32(storeValue32[0]);
							}
							break;
						case 8:
							if ((regStart >= 0) && (regStart + 8) <= localCountInBytes) {
								System.Buffer.BlockCopy(buf, regStart, storeValue64, 0, 8);
								reg.UpdateRegVal64(storeValue64[0]);
							}
							break;
						default:
							// Only 4- and 8-byte registers are supported. Any other size aborts
							// the refresh partway, after earlier registers have already been
							// updated.
							throw new Utility.InternalApplicationException("Unhandled register size in RegRefresh");
					}
				}
			}
		}

		#endregion private method
	}
}
