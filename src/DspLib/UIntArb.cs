using System;

namespace Keysight.ModularInstruments.Core.DspLib
{
    /// <summary>
    /// Implements an arbitrary precision unsigned int class.
    /// It is used to do GF(2) polynomial division to get
    /// decimation indeces.
    /// </summary>
    public class UIntArb
    {
        /// <summary>
        /// mArray[0] holds the lowest 64 bits. Operators that return a result trim leading zero
        /// words but always keep at least one word.
        /// </summary>
        public UInt64[] mArray;  // little endian, can be any size

        /// <summary>
        /// Compares word by word, so both values must be trimmed for equal numbers to match.
        /// Passing null gives false; passing another type throws.
        /// </summary>
        public override bool Equals(object ua) { if (ReferenceEquals(ua, null)) return false; ulong[] m1 = ((UIntArb)ua).mArray, m2 = mArray; if (m1.Length != m2.Length) return false; for (int i = 0; i < m1.Length; i++) if (m1[i] != m2[i]) return false; return true; }

        /// <summary>
        /// Calls Equals on the left operand; a null left side is equal only to null.
        /// </summary>
        public static bool operator ==(UIntArb ua, UIntArb ub) { if (ReferenceEquals(ua, null)) return ReferenceEquals(ub, null); return ua.Equals(ub as object); }

        /// <summary>
        /// Return degree of the number (highest set bit)_
        /// </summary>
        public int Degree()
        {
            int i = 0;
            int j = mArray.Length - 1;
            UInt64 x = mArray[j];
            // Binary search for the highest set bit in the top word: 32, then 16, 8, 4, 2, 1.
            // Example: 0x10 gives 4. A zero value also gives 0.
            for (int s = 32; s > 0; s >>= 1)
                if ((x & (~0UL << (i + s))) != 0)
                    i += s;
            return i + j * 64;
        }

        /// <summary>
        /// Uses only the lowest word, which agrees with Equals because equal values have identical
        /// arrays.
        /// </summary>
        public override int GetHashCode() { return mArray[0].GetHashCode(); }

        public static bool operator !=(UIntArb ua, UIntArb ub) { return !(ua == ub); }

        /// <summary>
        /// Return exclusive-or of 2 numbers
        /// </summary>
        public static UIntArb operator ^(UIntArb ua, UIntArb ub)
        {
            UInt64[] A = ua.mArray, B = ub.mArray;
            int l = Math.Min(A.Length, B.Length);
            int i = 0;
            UInt64[] C = new UInt64[Math.Max(A.Length, B.Length)];
            for (; i < l; i++)  // do common entries of both
                C[i] = A[i] ^ B[i];
            for (; i < A.Length; i++)  // copy extra of A
                C[i] = A[i];
            for (; i < B.Length; i++)  // copy extra of B
                C[i] = B[i];
            return new UIntArb(C).Trim();
        }

        private UIntArb Trim()
        {  // shrink as possible
            UInt64[] A = mArray;
            int i;
            // Keeps at least one word so that zero is still stored as a single word.
            for (i = A.Length; i > 1; --i)
                if (A[i - 1] != 0) break;
            Array.Resize(ref mArray, i);
            return this;
        }

        /// <summary>
        /// Return logical and of 2 numbers
        /// </summary>
        public static UIntArb operator &(UIntArb ua, UIntArb ub)
        {
            UInt64[] A = ua.mArray, B = ub.mArray;
            int l = Math.Min(A.Length, B.Length);
            int i = 0;
            // The result is only as long as the shorter operand, because AND with the missing
            // words is zero.
            UInt64[] C = new UInt64[l];
            for (; i < l; i++)  // do common entries of both
                C[i] = A[i] & B[i];

            return new UIntArb(C).Trim();
        }

        /// <summary>
        /// Return logical OR of 2 numbers
        /// </summary>
        public static UIntArb operator |(UIntArb ua, UIntArb ub)
        {
            UInt64[] A = ua.mArray, B = ub.mArray;
            UInt64[] C = new UInt64[Math.Max(A.Length, B.Length)];
            int l = Math.Min(A.Length, B.Length);
            int i = 0;
            for (; i < l; i++)  // do common entries of both
                C[i] = A[i] | B[i];
            for (; i < A.Length; i++)  // copy extra of A
                C[i] = A[i];
            for (; i < B.Length; i++)  // copy extra of B
                C[i] = B[i];
            return new UIntArb(C).Trim();
        }

        /// <summary>
        /// Unsigned subtract with carry propagation
        /// </summary>
        /// <param name="uarb"></param>
        /// <param name="subt"></param>
        /// <returns></returns>
        public static UIntArb operator -(UIntArb uarb, UInt64 subt)
        {
            UInt64[] A = uarb.mArray;
            // One extra word takes any final borrow. If subt is larger than the value, that word
            // wraps to all ones instead of failing.
            UInt64[] C = new UInt64[A.Length + 1];
            int i = 0;
            for (; i < A.Length; i++)
            {
                // The borrow is worked out before the subtraction, because C[i] wraps whenever
                // subt is larger than A[i].
                UInt64 borrow = (subt > A[i]) ? (UInt64)1 : (UInt64)0;
                C[i] = A[i] - subt;
                subt = borrow;
            }
            C[i] -= subt;   // possibly propagate final borrow

            return new UIntArb(C).Trim();
        }

        /// <summary>
        /// Unsigned add with carry propagation
        /// </summary>
        public static UIntArb operator +(UIntArb uarb, UInt64 add)
        {
            UInt64[] A = uarb.mArray;
            UInt64[] C = new ulong[A.Length + 1];
            int i = 0;
            for (; i < A.Length; i++)
            {
                C[i] = A[i] + add;
                // Unsigned addition wrapped if the sum is smaller than an addend. The carry goes
                // into the next word and finally into the extra word.
                add = ((A[i] > C[i]) ? (UInt64)1 : (UInt64)0);
            }
            C[i] += add;

            return new UIntArb(C).Trim();
        }

        /// <summary>
        /// Shift left (arithmetic)
        /// </summary>
        public static UIntArb operator <<(UIntArb uarb, int shift)
        {
            UInt64[] A = uarb.mArray;
            // Room for whole-word moves plus one word to take the bits that spill out of the top.
            UInt64[] C = new UInt64[A.Length + shift / 64 + 1];
            int i = 0;
            int j = 0;
            for (; shift > 63; shift -= 64)
                i++;
            for (; j < A.Length; j++)
            {
                C[i] |= A[j] << shift; i++;
                // The shift > 0 guard avoids A >> 64, which C# masks to A >> 0 and would copy the
                // whole word.
                C[i] = (UInt64)((shift > 0) ? A[j] >> (64 - shift) : 0);
            }

            return new UIntArb(C).Trim();
        }

        /// <summary>
        /// Shift right (logical
        /// </summary>
        public static UIntArb operator >>(UIntArb uarb, int shift)
        {
            UInt64[] A = uarb.mArray;
            // Drops whole words that are shifted out. Shifting past the length throws at A[i],
            // because the index runs off the array.
            UInt64[] C = new UInt64[Math.Max(1, A.Length - shift / 64)];
            int i = 0;
            int j = 1;
            for (; shift > 63; shift -= 64)
                i++;
            C[0] = A[i] >> shift;
            for (; j < C.Length; j++)
            {
                if (shift > 0)
                    C[j - 1] |= A[i + 1] << (64 - shift);
                i++;
                C[j] = A[i] >> shift;  // logical shift
            }

            return new UIntArb(C).Trim();
        }

        public static implicit operator UIntArb(string str)
        {
            return new UIntArb(str);
        }

        public static implicit operator UIntArb(int val)
        {
            return new UIntArb(val);
        }

        public UIntArb Clone()
        {
            // Shares the same array instance, so changing mArray on the clone also changes the
            // source.
            return new UIntArb(mArray);
        }

        public UIntArb()
        {
        }

        public UIntArb(int val)
        {
            mArray = new UInt64[1];
            // A negative int is reinterpreted as a large unsigned 64-bit value.
            mArray[0] = (UInt64)val;
        }

        public UIntArb(UInt64[] m)
        {
            mArray = m;
            Trim();
        }

        public UIntArb(string str)
        {
            // The string is read as hexadecimal. An all-zero or empty string gives a single
            // zero word.
            string m = str.Trim().TrimStart(new char[] { '0' });  // remove leading zeroes
            if (m.Length == 0) m = "0";
            int strlen = m.Length;  // can be any length

            int ssize = 16;  // chars per ulong

            mArray = new UInt64[(strlen + ssize - 1) / ssize]; // chars per array element = size of UIntArb
            for (int i = 0; i < mArray.Length; i++)
            {
                // Slices 16 hex digits per word from the right end. The last word takes whatever
                // shorter prefix is left over.
                int start = strlen - (i + 1) * ssize;
                int len = ssize;
                if (start < 0)
                {
                    len = len + start;
                    start = 0;
                }

                mArray[i] = Convert.ToUInt64(m.Substring(start, len), 16);
            }
        }

        public override string ToString()
        {
            String s = "";
            for (int i = 0; i < mArray.Length; i++)
                s = mArray[i].ToString("x16") + s;
            // Removing leading zeros means a zero value gives an empty string.
            return s.TrimStart(new Char[] { '0' });
        }
    }
}
