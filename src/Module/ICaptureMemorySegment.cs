namespace Keysight.ModularInstruments.Core.Module
{
    /// <summary>
    /// A segment of capture memory, handed out by an ICaptureMemory under a capture ID.
    /// </summary>
    public interface ICaptureMemorySegment
    {
        /// <summary>
        /// The capture ID the segment was allocated under.
        /// </summary>
        int CaptureID { get; }

        /// <summary>
        /// The capture memory that owns the segment.
        /// </summary>
        ICaptureMemory CaptureMemory { get; set; }

        /// <summary>
        /// Start address of the segment in its memory.
        /// </summary>
        ulong StartAddress { get; set; }

        /// <summary>
        /// Size of the segment.
        /// </summary>
        ulong Size { get; set; }

        /// <summary>
        /// True when the segment has an owner and a nonzero size.
        /// </summary>
        bool IsAllocated { get; }

        /// <summary>
        /// True when the segment holds valid captured data; the driver sets it.
        /// </summary>
        bool ContainsValidData { get; set; }

        /// <summary>
        /// The settings the segment was captured with.
        /// </summary>
        object Settings { get; set; }

        /// <summary>
        /// Prepares the segment for a new capture.
        /// </summary>
        void Initialize();
    }
}
