using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Common.Shared;


namespace Keysight.ModularInstruments.Core.Module
{
    /// <summary>
    /// Generic memory segment object class.
    /// </summary>
    public class AbstractCaptureMemorySegment : ICaptureMemorySegment
    {
        /// <summary>
        /// Creates a new instance of the memory segment class.
        /// </summary>
        /// <param name="captureID">segment object.</param>
        /// <param name="captureMemory">The associated memory blocks</param>
        /// <param name="startAddress">start address of memory segment.</param>
        /// <param name="size">Size of memory segment.</param>
        /// <param name="wordSize">Word Size</param>
        public AbstractCaptureMemorySegment(int captureID, ICaptureMemory captureMemory, ulong startAddress, ulong size, WordSize wordSize)
        {
            // The wordSize argument is not stored.
            CaptureID = captureID;
            CaptureMemory = captureMemory;
            StartAddress = startAddress;
            Size = size;
            // A new segment never reports valid data until the driver sets this flag.
            ContainsValidData = false;
         }

        /// <summary>
        /// Creates a new, not yet allocated instance of the memory segment class.
        /// </summary>
        /// <param name="captureID">segment object.</param>
        /// <param name="captureMemory">The associated memory blocks</param>
        public AbstractCaptureMemorySegment(int captureID, ICaptureMemory captureMemory)
        {
            CaptureID = captureID;
            CaptureMemory = captureMemory;
            // Size 0 is what marks this segment as not yet allocated in IsAllocated.
            StartAddress = 0;
            Size = 0;
            ContainsValidData = false;
        }

        /// <summary>
        /// Sets memory attributes. 
        /// </summary>
        /// <param name="startAddress">start address of memory segment.</param>
        /// <param name="size">Size of memory segment.</param>
        public void SetMemoryAttributes(ulong startAddress, ulong size)
        {
            // Only the address and size change here; CaptureID, ownership and the valid-data flag
            // stay as they were.
            StartAddress = startAddress;
            Size = size;
        }

        /// <summary>
        /// Readonly capture id
        /// </summary>
        public  int CaptureID { get; private set; }

        /// <summary>
        /// The associated capture memory.
        /// </summary>
        public ICaptureMemory CaptureMemory { get; set; }

        /// <summary>
        /// Start address in memory.
        /// </summary>
        public virtual ulong StartAddress { get; set; }

        /// <summary>
        /// Size of allocated memory buffer.
        /// </summary>
        public virtual ulong Size { get; set; }

        /// <summary>
        /// Readonly Property that returns whether the memory is already allocated.
        /// </summary>
        public virtual bool IsAllocated 
        { 
            get
            {
                // A segment counts as allocated only when it has an owner and a nonzero size;
                // setting Size to 0 makes it unallocated again.
                return CaptureMemory != null && Size != 0;
            }
        }

        /// <summary>
        /// Returns whether the memory contains a valid data.
        /// Driver sets this value.
        /// </summary>
        public virtual bool ContainsValidData { get; set; }

        /// <summary>
        /// The associated settings of the memory segment
        /// </summary>
        public virtual object Settings { get; set; }

        /// <summary>
        /// Placeholder for Initialize, maintained for compatibility.
        /// </summary>
        public virtual void Initialize()
        {
            // Initializing marks any existing data as invalid but keeps the address and size.
            ContainsValidData = false;
        }
    }
}
