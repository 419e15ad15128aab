/*
 * Tests a fixed-capacity cache of path and correction data keyed by byte arrays. Keys compare by
 * their byte contents, not by reference. The count stays at the capacity, and an add beyond it
 * drops the oldest entry. Adding an equal key again replaces its value and counts as the newest.
 */
using Keysight.ModularInstruments.Core.Module.PathAndCorrections;
using Xunit;

namespace Core.Tests.Modulation
{
    public class PathAndCorrectionsCacheTests
    {
        private class Key : AbstractPathAndCorrectionsKey
        {
            /// <summary>
            /// The bytes alone decide key equality. Fresh Key objects with the same bytes find the
            /// same entry.
            /// </summary>
            public Key(params byte[] bytes) { mKeyArray = bytes; }
        }

        [Fact]
        public void CacheKeepsItsSizeFindsKeysByValueAndDropsTheOldest()
        {
            var cache = new PathAndCorrectionsCache<Key, string>(2);
            cache.Add(new Key(1, 2), "a");
            cache.Add(new Key(2, 1), "b");
            // With a capacity of 2, this third add evicts {1, 2}, the oldest.
            cache.Add(new Key(3), "c");

            Assert.Equal(2, cache.Count);
            // {1, 2} is gone while {2, 1} remains, so byte order matters and the two are distinct
            // keys.
            Assert.False(cache.ContainsKey(new Key(1, 2)));
            string value;
            Assert.True(cache.TryGetValue(new Key(2, 1), out value));
            Assert.Equal("b", value);
        }

        [Fact]
        public void AddingAnEqualKeyAgainMakesItTheNewest()
        {
            var cache = new PathAndCorrectionsCache<Key, string>(2);
            cache.Add(new Key(1), "a");
            cache.Add(new Key(2), "b");
            // Re-adding key 1 makes it the newest, so the add of 3 evicts key 2 instead.
            cache.Add(new Key(1), "a2");
            cache.Add(new Key(3), "c");

            string value;
            Assert.True(cache.TryGetValue(new Key(1), out value));
            Assert.Equal("a2", value);
            Assert.False(cache.ContainsKey(new Key(2)));
        }
    }
}
