/*
 * Tests AbstractCaptureMemoryManager over a minimal capture memory: allocating, freeing and
 * resizing segments, refusing a request that does not fit, and freeing associated segments
 * together. LinearCaptureMemory keeps its segments in a list and places them first fit, counting
 * in 32-bit words, while the manager can take sizes in another word size. Free space is read back
 * through the manager in bytes.
 */
using System.Collections.Generic;
using System.Linq;
using Keysight.ModularInstruments.Core.Module;
using Xunit;

namespace Core.Tests.Modulation
{
    public class CaptureMemoryTests
    {
        /// <summary>
        /// A capture memory of 32-bit words that hands out segments first fit.
        /// </summary>
        private class LinearCaptureMemory : ICaptureMemory
        {
            /// <summary>
            /// Capacity in 32-bit words.
            /// </summary>
            private readonly ulong mWords;
            private readonly List<ICaptureMemorySegment> mSegments = new List<ICaptureMemorySegment>();

            public LinearCaptureMemory(ulong words) { mWords = words; }

            public WordSize NativeWordSize { get { return WordSize.Word32; } }
            /// <summary>
            /// Free bytes are 4 times the words not held by segments: 1000 words with segments of
            /// 200 and 300 leave 4 × 500 = 2000.
            /// </summary>
            public ulong FreeSpaceInBytes { get { return 4 * (mWords - (ulong)mSegments.Sum(s => (long)s.Size)); } }
            /// <summary>
            /// Treats all free space as one block and ignores fragmentation.
            /// </summary>
            public ulong MaxFreeBlockInBytes { get { return FreeSpaceInBytes; } }
            public ulong GetExpectedMemoryBlockSizeInBytes(ulong requiredSize) { return requiredSize; }

            public bool GetPostFreeAllocMemorySize(ICaptureMemorySegment[] segmentsToBeFreed, ulong[] minimumSizes, out ulong freeSpaceInBytes, out ulong maxFreeBlockInBytes)
            {
                throw new System.NotSupportedException();
            }

            /// <summary>
            /// First fit: walks the segments by start address, stops at the first gap in front of a
            /// segment that is large enough, and otherwise places the new segment after the last
            /// one. With segments [0,200) and [200,500), a request for 500 starts at 500 and fits
            /// in 1000 words.
            /// </summary>
            public ICaptureMemorySegment Allocate(int captureID, ulong minimumSize)
            {
                ulong start = 0;
                foreach (var segment in mSegments.OrderBy(s => s.StartAddress))
                {
                    if (segment.StartAddress - start >= minimumSize)
                        break;
                    start = segment.StartAddress + segment.Size;
                }
                // Returns null when the request runs past the capacity; the manager passes that
                // null on to its caller.
                if (start + minimumSize > mWords)
                    return null;
                var created = new AbstractCaptureMemorySegment(captureID, this, start, minimumSize, WordSize.Word32);
                mSegments.Add(created);
                return created;
            }

            /// <summary>
            /// Frees the segment and then allocates again under the same CaptureID, read from the
            /// old segment object, so the segment's own space can be reused; it returns true even
            /// when the new allocation fails.
            /// </summary>
            public bool Resize(ref ICaptureMemorySegment memorySegment, ulong minimumSize)
            {
                Free(memorySegment);
                memorySegment = Allocate(memorySegment.CaptureID, minimumSize);
                return true;
            }

            public void Free(ICaptureMemorySegment memorySegment) { mSegments.Remove(memorySegment); }
            public void Reset() { mSegments.Clear(); }
        }

        [Fact]
        public void ManagerAllocatesFreesResizesAndRefusesTooLargeRequests()
        {
            // Sizes given to the manager are 16-bit words; the memory counts 32-bit words.
            var manager = new AbstractCaptureMemoryManager(default(MemoryOption), WordSize.Word16);
            manager.AddMemory(new LinearCaptureMemory(1000));

            // 400 and 600 16-bit words take 200 and 300 32-bit words, leaving 500 of 1000, so the
            // free space is 4000 − 2000 bytes.
            var first = manager.Allocate(400);
            var second = manager.Allocate(600);
            Assert.NotEqual(first.CaptureID, second.CaptureID);
            Assert.Equal(4000UL - 4 * 500, manager.FreeSpaceInBytes);

            manager.Free(first);
            Assert.Null(manager.GetCaptureMemorySegment(first.CaptureID));
            // Once the first segment is freed, only the second segment's 300 words are in use.
            Assert.Equal(4000UL - 4 * 300, manager.FreeSpaceInBytes);

            var resized = second;
            // 1000 16-bit words is 500 memory words; the resized segment keeps its CaptureID and
            // stays findable under it.
            Assert.True(manager.Resize(ref resized, 1000));
            Assert.Equal(second.CaptureID, resized.CaptureID);
            Assert.Same(resized, manager.GetCaptureMemorySegment(second.CaptureID));
            Assert.Equal(500UL, resized.Size);

            // The resized segment now fills [0,500); 1002 16-bit words needs 501 words, and 500 +
            // 501 exceeds 1000, so the request is refused.
            Assert.Null(manager.Allocate(1002));
            // 1000 16-bit words needs exactly the remaining 500 words, which end right at the
            // capacity, so it fits.
            Assert.NotNull(manager.Allocate(1000));
        }

        [Fact]
        public void FreeingASegmentFreesItsAssociate()
        {
            // With Word32 on both sides, sizes pass to the memory unchanged.
            var manager = new AbstractCaptureMemoryManager(default(MemoryOption), WordSize.Word32);
            manager.AddMemory(new LinearCaptureMemory(1000));
            var acquire = manager.Allocate(100);
            var waveform = manager.Allocate(200);
            manager.AssociateCaptureMemorySegments(acquire.CaptureID, waveform.CaptureID);

            // Freeing one member of an association also frees its associate, so the memory's full
            // 4000 bytes are free again.
            manager.Free(acquire);

            Assert.Null(manager.GetCaptureMemorySegment(waveform.CaptureID));
            Assert.Equal(4000UL, manager.FreeSpaceInBytes);

            // An associate freed on its own first leaves nothing more to free.
            acquire = manager.Allocate(100);
            waveform = manager.Allocate(200);
            manager.AssociateCaptureMemorySegments(acquire.CaptureID, waveform.CaptureID);
            // Freeing the associate first and then the other segment still leaves exactly the full
            // 4000 bytes free.
            manager.Free(waveform);
            manager.Free(acquire);
            Assert.Equal(4000UL, manager.FreeSpaceInBytes);
        }
    }
}
