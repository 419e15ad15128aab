/*
 * Base for cache keys whose identity is a byte array filled in by subclasses. The nested
 * EqualityComparer treats two keys as equal when their arrays hold the same bytes in the same
 * order. It hashes a key by the sum of its bytes, computed on first use and cached in mHashCode.
 */
using System.Collections.Generic;
using System.Linq;

namespace Keysight.ModularInstruments.Core.Module.PathAndCorrections
{
    public class AbstractPathAndCorrectionsKey
    {
        protected byte[] mKeyArray;

        private int mHashCode;

        protected AbstractPathAndCorrectionsKey()
        {
            this.mHashCode = 0;
        }

        /// <summary>
        /// Example: {1, 2, 3} and {3, 2, 1} both hash to 6, yet the comparer still treats them as
        /// unequal. A subclass that changes mKeyArray after hashing must call this again, because
        /// GetHashCode only recomputes while the cached value is 0.
        /// </summary>
        protected void SetHashCode()
        {
            if (this.mKeyArray != null)
            {
                this.mHashCode = this.mKeyArray.Sum(x => x);
            }
            else
            {
                this.mHashCode = 0;
            }
        }

        public class EqualityComparer : IEqualityComparer<AbstractPathAndCorrectionsKey>
        {
            public bool Equals(AbstractPathAndCorrectionsKey left, AbstractPathAndCorrectionsKey right)
            {
                var key1 = left;
                var key2 = right;
                // Two nulls are equal; a null and a non-null key are not.
                if (key1 == null || key2 == null)
                {
                    return key1 == key2;
                }

                return key1.mKeyArray.SequenceEqual(key2.mKeyArray);
            }

            public int GetHashCode(AbstractPathAndCorrectionsKey key)
            {
                if (null == key)
                {
                    throw new System.ArgumentNullException("key");
                }

                // 0 also means "not computed yet", so a key whose bytes sum to 0 is summed again
                // on every call.
                if (0 == key.mHashCode)
                {
                    key.SetHashCode();
                }

                return key.mHashCode;
            }
        }
    }
}
