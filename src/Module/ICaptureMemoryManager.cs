namespace Keysight.ModularInstruments.Core.Module
{
    /// <summary>
    /// Manages the capture memories of an instrument: hands out segments under capture IDs,
    /// resizes and frees them, and keeps pairs of associated segments.
    /// Sizes passed in are counted in WordSize words.
    /// </summary>
    public interface ICaptureMemoryManager
    {
        /// <summary>
        /// Memory option of the instrument.
        /// </summary>
        MemoryOption MemoryOption { get; }

        /// <summary>
        /// Word size in which sizes passed to the manager are counted.
        /// </summary>
        WordSize WordSize { get; }

        /// <summary>
        /// Free space of all the memories, in bytes.
        /// </summary>
        ulong FreeSpaceInBytes { get; }

        /// <summary>
        /// Largest free block of any memory, in bytes.
        /// </summary>
        ulong MaxFreeBlockInBytes { get; }

        /// <summary>
        /// The default memory segment.
        /// </summary>
        ICaptureMemorySegment DefaultMemorySegment { get; set; }

        /// <summary>
        /// Returns the block size in bytes allocated for a required size.
        /// </summary>
        /// <param name="RequiredSize">A memory size in bytes</param>
        /// <returns>The block size in bytes</returns>
        ulong GetExpectedMemoryBlockSizeInBytes(ulong RequiredSize);

        /// <summary>
        /// Returns the free space and largest free block as if the given segments were freed and
        /// then the given sizes allocated.
        /// </summary>
        /// <param name="segmentsToBeFreed">Segments to be freed</param>
        /// <param name="minimumSizes">Sizes to be allocated afterwards</param>
        /// <param name="freeSpaceInBytes">Expected free space in bytes</param>
        /// <param name="maxFreeBlockInBytes">Expected largest free block in bytes</param>
        /// <returns>True if all the sizes could be allocated</returns>
        bool GetPostFreeAllocMemorySize(ICaptureMemorySegment[] segmentsToBeFreed, ulong[] minimumSizes,
                                        out ulong freeSpaceInBytes, out ulong maxFreeBlockInBytes);

        /// <summary>
        /// Allocates a segment of at least minimumSize words under a new capture ID.
        /// </summary>
        /// <param name="minimumSize">Minimum size in WordSize words</param>
        /// <returns>The segment, or null when no memory has room</returns>
        ICaptureMemorySegment Allocate(ulong minimumSize);

        /// <summary>
        /// Resizes a segment to at least minimumSize words.
        /// </summary>
        /// <param name="memorySegment">The segment; replaced when a new one is made</param>
        /// <param name="minimumSize">Minimum size in WordSize words</param>
        /// <returns>True if a new segment was made</returns>
        bool Resize(ref ICaptureMemorySegment memorySegment, ulong minimumSize);

        /// <summary>
        /// Frees a segment and its associate.
        /// </summary>
        /// <param name="memorySegment">The segment to free</param>
        void Free(ICaptureMemorySegment memorySegment);

        /// <summary>
        /// Frees every segment of every memory.
        /// </summary>
        void Reset();

        /// <summary>
        /// Adds a capture memory.
        /// </summary>
        /// <param name="captureMemory">The memory to add</param>
        void AddMemory(ICaptureMemory captureMemory);

        /// <summary>
        /// Removes a capture memory.
        /// </summary>
        /// <param name="captureMemory">The memory to remove</param>
        void RemoveMemory(ICaptureMemory captureMemory);

        /// <summary>
        /// Removes every capture memory.
        /// </summary>
        void RemoveAllMemories();

        /// <summary>
        /// Associates a second segment with a segment; freeing or resizing the first frees the
        /// second.
        /// </summary>
        /// <param name="CaptureID">The segment</param>
        /// <param name="AssociateID">Its associate</param>
        void AssociateCaptureMemorySegments(int CaptureID, int AssociateID);

        /// <summary>
        /// Removes a segment's association.
        /// </summary>
        /// <param name="CaptureID">The segment</param>
        void DisassociateCaptureMemorySegment(int CaptureID);

        /// <summary>
        /// Returns the segment of a capture ID.
        /// </summary>
        /// <param name="captureID">The capture ID</param>
        /// <returns>The segment, or null</returns>
        ICaptureMemorySegment GetCaptureMemorySegment(int captureID);

        /// <summary>
        /// Returns the segment associated with a capture ID.
        /// </summary>
        /// <param name="CaptureID">The capture ID</param>
        /// <returns>The associated segment, or null</returns>
        ICaptureMemorySegment GetAssociateCaptureMemorySegment(int CaptureID);

        /// <summary>
        /// Marks the data of every segment invalid.
        /// </summary>
        void InvalidateAllCaptureData();
    }
}
