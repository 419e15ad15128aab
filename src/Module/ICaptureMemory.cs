namespace Keysight.ModularInstruments.Core.Module
{
    /// <summary>
    /// One capture memory: hands out, resizes and frees segments, and reports its free space.
    /// Sizes passed in are counted in NativeWordSize words.
    /// </summary>
    public interface ICaptureMemory
    {
        /// <summary>
        /// Word size in which this memory counts the sizes it is given.
        /// </summary>
        WordSize NativeWordSize { get; }

        /// <summary>
        /// Total free space in bytes.
        /// </summary>
        ulong FreeSpaceInBytes { get; }

        /// <summary>
        /// Largest contiguous free block in bytes.
        /// </summary>
        ulong MaxFreeBlockInBytes { get; }

        /// <summary>
        /// Returns the block size in bytes this memory would allocate for a required size.
        /// </summary>
        /// <param name="requiredSize">A memory size in bytes</param>
        /// <returns>The block size in bytes</returns>
        ulong GetExpectedMemoryBlockSizeInBytes(ulong requiredSize);

        /// <summary>
        /// Returns the free space and largest free block as if the given segments were freed and
        /// then the given sizes allocated.
        /// </summary>
        /// <param name="segmentsToBeFreed">Segments of this memory to be freed</param>
        /// <param name="minimumSizes">Sizes to be allocated afterwards</param>
        /// <param name="freeSpaceInBytes">Expected free space in bytes</param>
        /// <param name="maxFreeBlockInBytes">Expected largest free block in bytes</param>
        /// <returns>True if all the sizes could be allocated</returns>
        bool GetPostFreeAllocMemorySize(ICaptureMemorySegment[] segmentsToBeFreed, ulong[] minimumSizes,
                                        out ulong freeSpaceInBytes, out ulong maxFreeBlockInBytes);

        /// <summary>
        /// Allocates a segment of at least minimumSize words under the given capture ID.
        /// </summary>
        /// <param name="captureID">ID the segment must carry</param>
        /// <param name="minimumSize">Minimum size in NativeWordSize words</param>
        /// <returns>The segment, or null when there is no room</returns>
        ICaptureMemorySegment Allocate(int captureID, ulong minimumSize);

        /// <summary>
        /// Resizes a segment to at least minimumSize words, possibly replacing it with a new
        /// segment under the same capture ID.
        /// </summary>
        /// <param name="memorySegment">The segment; replaced when a new one is made</param>
        /// <param name="minimumSize">Minimum size in NativeWordSize words</param>
        /// <returns>True if a new segment was made</returns>
        bool Resize(ref ICaptureMemorySegment memorySegment, ulong minimumSize);

        /// <summary>
        /// Frees a segment of this memory.
        /// </summary>
        /// <param name="memorySegment">The segment to free</param>
        void Free(ICaptureMemorySegment memorySegment);

        /// <summary>
        /// Frees every segment.
        /// </summary>
        void Reset();
    }
}
