using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Module
{
    /// <summary>
    /// AbstractCaptureMemoryManager class to manage CaptureMemory.
    /// </summary>
    public class AbstractCaptureMemoryManager : ICaptureMemoryManager
    {
        #region Protected Members
        /// <summary>
        /// List of CaptureMemory objects owned by the manager
        /// </summary>
        protected List<ICaptureMemory> mCaptureMemories = new List<ICaptureMemory>();

        /// <summary>
        /// Synchronization Object, to support multi-thread.
        /// </summary>
        protected readonly object mLock = new object();

        /// <summary>
        /// Internal mapping of CaptureIDs to MemorySegments.
        /// </summary>
        protected Dictionary<int, ICaptureMemorySegment> mCaptureIDtoSegmentMap = new Dictionary<int, ICaptureMemorySegment>();

        /// <summary>
        /// Internal mapping of CaptureIDs to AssociateCaptureIDs.
        /// </summary>
        protected readonly Dictionary<int, int> mCaptureIDtoAssociateID = new Dictionary<int, int>();

        /// <summary>
        /// Next Capture ID.
        /// Note: static, shared by all AbstractCaptureMemoryManagers.
        /// </summary>
        protected static int mNextCaptureID = 100;

        /// <summary>
        /// Capture ID generation lock.
        /// Note: static, shared by all AbstractCaptureMemoryManagers.
        /// </summary>
        protected static readonly object CaptureIdGenerationLock = new object();
        #endregion
        #region Constructors
        /// <summary>
        /// Creates an instance of AbstractCaptureMemoryManager.
        /// </summary>
        /// <param name="memoryOption">Memory Option for the instrument.</param>
        /// <param name="wordSize">Word Size for the instrument.</param>
        public AbstractCaptureMemoryManager(MemoryOption memoryOption, WordSize wordSize)
        {
            // Set once here and read-only afterwards; sizes passed in by callers are in units of
            // this word size.
            MemoryOption = memoryOption;
            WordSize = wordSize;
        }
        #endregion
        #region ICaptureMemoryManager Members
        /// <summary>
        /// Readonly Memory Option.
        /// </summary>
        public virtual MemoryOption MemoryOption { get; private set; }

        /// <summary>
        /// Available (readonly) free space in bytes.
        /// This is the sum of free space available from all the owned CaptureMemory objects.
        /// </summary>
        public virtual ulong FreeSpaceInBytes
        {
            get
            {
                // The lock keeps the total consistent while memories are added or removed on other
                // threads.
                lock (mLock)
                {
                    ulong freeSpaceInBytes = 0;

                    foreach (ICaptureMemory memory in mCaptureMemories)
                        freeSpaceInBytes += memory.FreeSpaceInBytes;

                    return freeSpaceInBytes;
                }
            }
        }

        /// <summary>
        /// Available (readonly) maximum free block in bytes.
        /// This is the maximum free block available from all of the owned CaptureMemory objects.
        /// </summary>
        public virtual ulong MaxFreeBlockInBytes
        {
            get
            {
                lock (mLock)
                {
                    ulong maxMemoryBlockinBytes = 0;

                    foreach (ICaptureMemory memory in mCaptureMemories)
                        maxMemoryBlockinBytes = Math.Max(maxMemoryBlockinBytes, memory.MaxFreeBlockInBytes);

                    return maxMemoryBlockinBytes;
                }
            }
        }

        /// <summary>
        /// Returns the memory block size allocated (in bytes) for a particular required size.
        /// </summary>
        /// <param name="RequiredSize">A memory size in bytes.</param>
        /// <returns>returns the memory block size (in bytes) allocated for the given size.</returns>
        public ulong GetExpectedMemoryBlockSizeInBytes(ulong RequiredSize)
        {
            // With no memories this returns 0; it reads mCaptureMemories without taking mLock.
            if (mCaptureMemories.Count == 0)
                return 0;

            // we force all CaptureMemory objects to be the same, so [0] provides us the correct info.
            return mCaptureMemories[0].GetExpectedMemoryBlockSizeInBytes(RequiredSize);
        }

        /// <summary>
        /// Returns free space in bytes and max free block in bytes as if the specified segments have been removed and the array of sizes allocated.
        /// </summary>
        /// <param name="segmentsToBeFreed"> The segments which will be Freed.</param>
        /// <param name="minimumSizes">the Array of minimum sizes which will be allocated after the segmentsToBeFreed have been Freed.</param>
        /// <param name="freeSpaceInBytes">Expected free space in bytes.</param>
        /// <param name="maxFreeBlockInBytes">Expected max free block in bytes.</param>
        /// <returns>true if all the elements of the sizeArray can be allocated.</returns>
        public virtual bool GetPostFreeAllocMemorySize(ICaptureMemorySegment[] segmentsToBeFreed, ulong[] minimumSizes,
                                            out ulong freeSpaceInBytes, out ulong maxFreeBlockInBytes)
        {
            lock (mLock)
            {
                // we force all CaptureMemory objects to be the same, so [0] provides us the correct info.
                if (mCaptureMemories.Count == 1)
                {
                    // With a single memory, its answer is passed through unchanged.
                    return mCaptureMemories[0].GetPostFreeAllocMemorySize(segmentsToBeFreed, minimumSizes, out freeSpaceInBytes, out maxFreeBlockInBytes);
                }
                // on future multi-modules each containing capture memory.
                ulong free = 0, maxBlock = 0;
                // Once one memory reports that all minimumSizes fit, the remaining memories are
                // asked with an empty size list. The sizes are then not counted twice, and those
                // memories report only the effect of freeing.
                bool allAllocations = false;
                List<ICaptureMemorySegment> oldSegments = new List<ICaptureMemorySegment>();
                foreach (ICaptureMemory memory in mCaptureMemories)
                {
                    oldSegments.Clear();
                    // Each memory is given only the segments it owns, matched by reference on
                    // CaptureMemory.
                    foreach (ICaptureMemorySegment segment in segmentsToBeFreed)
                        if (segment.CaptureMemory == memory)
                            oldSegments.Add(segment);

                    ulong freeSpace;
                    ulong maxFree;
                    if (!allAllocations)
                        allAllocations = memory.GetPostFreeAllocMemorySize(oldSegments.ToArray(), minimumSizes, out freeSpace, out maxFree);
                    else
                        memory.GetPostFreeAllocMemorySize(oldSegments.ToArray(), new ulong[0], out freeSpace, out maxFree);
                    free += freeSpace;
                    // The largest block is the maximum over memories, not a sum, because a segment
                    // cannot span two memories.
                    maxBlock = Math.Max(maxBlock, maxFree);
                }
                freeSpaceInBytes = free;
                maxFreeBlockInBytes = maxBlock;
                return allAllocations;
            }
        }

        /// <summary>
        /// Readonly WordSize.
        /// This is the minimum wordsize that the instrument supports.
        /// Wordsize cannot change for a module under a session.
        /// </summary>
        public virtual WordSize WordSize { get; private set; }

        /// <summary>
        /// Allocates memory segment based on the minimum size input.
        /// Automatically increments to the next convenient memory segment 
        /// that is above minimumSize without breaking contiguous values in memory.
        /// </summary>
        /// <param name="minimumSize">The minimum number of samples to allocate, the instrument will actually allocate this or larger.</param>
        /// <returns>A CaptureMemorySegment object.</returns>
        public virtual ICaptureMemorySegment Allocate(ulong minimumSize)
        {
            // Memories are tried in list order, and the segment comes from the first one that can
            // allocate.
            lock (mLock)
            {
                foreach (ICaptureMemory memory in mCaptureMemories)
                {
                    int CaptureID;
                    lock (CaptureIdGenerationLock)
                    {
                        // IDs come from a static counter shared by all managers, starting at 100.
                        // An ID is used up even when that memory fails to allocate, so IDs can
                        // have gaps.
                        CaptureID = mNextCaptureID++;
                    }

                    // minimumSize is in the manager's WordSize and is converted to the memory's
                    // native unit.
                    ulong minimumSizeTmp = ConvertWordSize(minimumSize, memory.NativeWordSize);

                    ICaptureMemorySegment segment = memory.Allocate(CaptureID, minimumSizeTmp);
                    if (segment != null)
                    {
                        // The map is keyed by the ID the manager issued, so a segment carrying any
                        // other ID is rejected.
                        if (segment.CaptureID != CaptureID)
                        {
                            throw new InternalApplicationException("MemorySegment's CaptureID is not set correctly.");
                        }

                        mCaptureIDtoSegmentMap.Add(CaptureID, segment);
                        return segment;                        
                    }
                }
                
                // No more room.
                return null;
            }
        }

        /// <summary>
        /// Converts a count in this manager's WordSize into a count in newSize. For example, 1000
        /// Word32 words become 2000 Word16 words, and 1000 Word16 words become 500 Word32 words; an
        /// odd Word16 count rounds down.
        /// </summary>
        private ulong ConvertWordSize(ulong size, WordSize newSize)
        {
            if (newSize == WordSize)
                return size;
            else if (newSize == WordSize.Word16 && WordSize == WordSize.Word32)
                return size * 2;
            else if (newSize == WordSize.Word32 && WordSize == WordSize.Word16)
                return size / 2;
            else
                throw new InternalApplicationException("Program Error. Unknown WordSize.");
        }

        /// <summary>
        /// Resizes the memory segment to provide additional memory to a coupled memory segment.
        /// Automatically increments to the next convenient memory segment 
        /// that is above minimumSize without breaking contiguous values in memory.
        /// </summary>
        /// <param name="memorySegment">The memory segment to be resized.</param>
        /// <param name="minimumSize">The minimum number of samples to allocate, the instrument will actually allocate this or larger.</param>
        /// <returns>whether a new memory segment was created.</returns>
        public virtual bool Resize(ref ICaptureMemorySegment memorySegment, ulong minimumSize)
        {
            lock (mLock)
            {
                if (memorySegment.CaptureMemory == null)
                {
                    throw new InternalApplicationException("MemorySegment's creator/owner is null.");
                }

                // Any associated segment is freed before resizing, and the link is dropped, so a
                // resize always breaks the association.
                if (mCaptureIDtoAssociateID.ContainsKey(memorySegment.CaptureID))
                {
                    ICaptureMemorySegment associate = GetAssociateCaptureMemorySegment(memorySegment.CaptureID);
                    if (associate != null)
                        Free(associate);
                    mCaptureIDtoAssociateID.Remove(memorySegment.CaptureID);
                }
                ulong minimumSizeTmp = ConvertWordSize(minimumSize, memorySegment.CaptureMemory.NativeWordSize);

                // The memory may replace memorySegment through the ref, so the map is updated
                // under the same CaptureID after the call.
                bool IsMemorySegmentNew = memorySegment.CaptureMemory.Resize(ref memorySegment, minimumSizeTmp);
                mCaptureIDtoSegmentMap[memorySegment.CaptureID] = memorySegment;
                return IsMemorySegmentNew;
            }
        }

        /// <summary>
        /// Free the memory segment.
        /// </summary>
        /// <param name="memorySegment">The memory segment to be Free().</param>
        public virtual void Free(ICaptureMemorySegment memorySegment)
        {
            lock (mLock)
            {
                if (memorySegment.CaptureMemory == null)
                {
                    throw new InternalApplicationException("MemorySegment's creator/owner is null.");
                }

                memorySegment.CaptureMemory.Free(memorySegment);

                // The segment is removed from the map before its associate is freed, so the
                // recursive Free below cannot find it again.
                mCaptureIDtoSegmentMap.Remove(memorySegment.CaptureID);

                if (mCaptureIDtoAssociateID.ContainsKey(memorySegment.CaptureID))
                {
                    // Freeing a segment also frees its associate, and the chain follows
                    // association links recursively. The associate's CaptureMemory must not be
                    // null, or this throws; an associate already freed on its own is skipped.
                    ICaptureMemorySegment associate = GetAssociateCaptureMemorySegment(memorySegment.CaptureID);
                    if (associate != null)
                        Free(associate);
                    mCaptureIDtoAssociateID.Remove(memorySegment.CaptureID);
                }
            }
        }

        /// <summary>
        /// Reset all memory objects (clear all pointers).
        /// </summary>
        public virtual void Reset()
        {
            lock (mLock)
            {
                foreach (ICaptureMemory memory in mCaptureMemories)
                {
                    memory.Reset();
                }

                // Both maps are cleared, so segments issued before Reset can no longer be found by
                // ID.
                mCaptureIDtoSegmentMap.Clear();
                mCaptureIDtoAssociateID.Clear();
            }
        }

        /// <summary>
        /// Adds memory to the owned CaptureMemory.
        /// </summary>
        /// <param name="captureMemory"> Capture Memory object to be added.</param>
        public virtual void AddMemory(ICaptureMemory captureMemory)
        {
            lock (mLock)
            {
                // All memories are assumed to have the same layout, because the size queries above
                // read only the first one.
                mCaptureMemories.Add(captureMemory);
            }
        }

        /// <summary>
        /// Removes memory from the collection of capture memory
        /// </summary>
        /// <param name="captureMemory">The capture memory to be removed.</param>
        public virtual void RemoveMemory(ICaptureMemory captureMemory)
        {
            lock (mLock)
            {
                mCaptureMemories.Remove(captureMemory);
            }
        }

        /// <summary>
        /// Remove all memory from the collection.
        /// </summary>
        public virtual void RemoveAllMemories()
        {
            lock (mLock)
            {
                mCaptureMemories.Clear();
            }
        }

        /// <summary>
        /// Associate two capture memory together.
        /// </summary>
        /// <param name="CaptureID">memory object one</param>
        /// <param name="AssociateID">memory object two</param>
        public void AssociateCaptureMemorySegments(int CaptureID, int AssociateID)
        {
            lock (mLock)
            {
                // Associate acquire and waveform segments
                mCaptureIDtoAssociateID.Add(CaptureID, AssociateID);
            }
        }

        /// <summary>
        /// Disassociates the capture memory, removing it from the associated memories collection.
        /// </summary>
        /// <param name="CaptureID">memory object to be disassociated</param>
        public void DisassociateCaptureMemorySegment(int CaptureID)
        {
            lock (mLock)
            {
                if (mCaptureIDtoAssociateID.ContainsKey(CaptureID))
                {
                    mCaptureIDtoAssociateID.Remove(CaptureID);
                }
            }
        }

        /// <summary>
        /// Retrives a captured memory segment from its ID.
        /// </summary>
        /// <param name="captureID">The ID of the segment to retrieve</param>
        /// <returns></returns>
        public virtual ICaptureMemorySegment GetCaptureMemorySegment(int captureID)
        {
            lock (mLock)
            {
                ICaptureMemorySegment captureMemorySegment;

                // An unknown ID gives null rather than throwing.
                mCaptureIDtoSegmentMap.TryGetValue(captureID, out captureMemorySegment);

                return captureMemorySegment;
            }
        }

        /// <summary>
        /// Gets the associated memory segment given its ID
        /// </summary>
        /// <param name="CaptureID">the ID of the associate</param>
        /// <returns>the captured memory segment</returns>
        public ICaptureMemorySegment GetAssociateCaptureMemorySegment(int CaptureID)
        {
            lock (mLock)
            {
                ICaptureMemorySegment captureMemorySegment = null;

                if (mCaptureIDtoAssociateID.ContainsKey(CaptureID))
                {
                    // An associate ID that is no longer in the segment map gives null.
                    captureMemorySegment = this.GetCaptureMemorySegment(mCaptureIDtoAssociateID[CaptureID]);
                }

                return captureMemorySegment;
            }
        }

        /// <summary>
        /// Invalidates all captured data.
        /// </summary>
        public void InvalidateAllCaptureData()
        {
            lock (mLock)
            {
                // Only segments currently in the map are marked; segments already freed are left
                // untouched.
                foreach (ICaptureMemorySegment memorySegment in mCaptureIDtoSegmentMap.Values)
                {
                    memorySegment.ContainsValidData = false;
                }
            }
        }

        /// <summary>
        /// The default memory segment.
        /// </summary>
        public ICaptureMemorySegment DefaultMemorySegment { get; set; }
        #endregion
    }
}
