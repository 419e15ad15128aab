using System;

namespace Keysight.ModularInstruments.Core.DspLib
{
    /// <summary>
    /// Defines methods that operate on an array of
    /// longs that are operated on bit-wise with each
    /// long being treated as a polynomial instead of
    /// a number.   For example, instead of adding the array
    /// bits, XOR them.   Modulo functions only work
    /// when no bits are set in the uList.x high 32-bits,
    /// i.e when using the x in UInt32 only functions.
    /// </summary>
    public class BinPoly
    {
        /// <summary>
        /// Multiplies  two 64-bit numbers, a and b, as polynomials with
        /// modulus to create a polynomial, ie a(x)b(x) = ab(x) (mod modulus).
        /// Returns their product as an integer.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="modulus"></param>
        /// <returns></returns>
        public static ulong Mult(ulong a, ulong b, ulong modulus)
        {

            // first find the values of the high order bits
            // so we know where to start
            int modulusBitWidth = 0;
            int aBitWidth = 0;
            // Binary search for the highest set bit, trying steps of 32, 16, 8, 4, 2 and 1. The
            // result is the polynomial degree. Example: 0b1011 gives 3. Both 0 and 1 give 0. The
            // shift amount is i + width, which stays below 64.
            for (int i = 32; i > 0; i >>= 1)
            {
                if ((modulus & ~((1UL << i + modulusBitWidth) - 1UL)) != 0)
                    modulusBitWidth += i;

                if ((a & ~((1UL << i + aBitWidth) - 1UL)) != 0)
                    aBitWidth += i;
            }

            ulong mult = 0;
            // After each shift, a set bit at the modulus degree is cleared by XOR with the
            // modulus, which keeps the running product below that degree.
            ulong modHighBit = (1UL << modulusBitWidth);
            ulong aHighBit = (1UL << aBitWidth);
            // Horner's scheme over a's bits from highest to lowest, with XOR as addition. The
            // product is fully reduced only when b's degree is below the modulus degree. Example:
            // a = x (2), b = x (2), modulus x^2+x+1 (7) gives 3, i.e. x + 1.
            for (int i = 0; i <= aBitWidth; i++)
            {
                mult <<= 1; // Shift the result over 1
                // if the result now has coeff of x^64 (or where best place to modulo) set, add the modulus to become the lower 64-bits
                if ((mult & modHighBit) != 0)
                    mult ^= modulus;
                if ((a & aHighBit) != 0)  // See if the highest coefficient is a 1
                    mult ^= b; // If it is, add b to the result
                a <<= 1; // Loop in order of highest to lowest coeff.
            }
            return mult;
        }
        /// <summary>
        /// Taking one 64-bit # as a polynomial, 
        /// Divides it by the other mod 2 and returns the remainder.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static ulong Mod(ulong a, ulong b)
        {
            int i;
            int aBitWidth = 0;
            int bBitWidth = 0;
            // first find the values of the high order bits
            // so we know where to start
            for (i = 32; i > 0; i >>= 1)
            {
                if ((a & ~((1UL << i + aBitWidth) - 1UL)) != 0)
                    aBitWidth += i;

                if ((b & ~((1UL << i + bBitWidth) - 1UL)) != 0)
                    bBitWidth += i;
            }

            ulong remain = a;

            // Polynomial long division: every set bit from a's degree down to b's degree is
            // cancelled by a shifted copy of b. Example: 0b111 mod 0b11 gives 1, i.e. (x^2+x+1)
            // mod (x+1) = 1.
            for (i = aBitWidth; i >= bBitWidth; i--)
                if ((remain & (1UL << (i))) != 0)
                    remain ^= (b << (i - bBitWidth));

            return remain;
        }
        /// <summary>
        /// Finds the greatest common denominator of two 64-bit numbers
        /// , a and b as polynomials.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static ulong Gcd(ulong a, ulong b)
        {
            ulong c;
            do
            {
                // Euclid's algorithm; it ends when the remainder reaches 0, and the last non-zero
                // divisor is the result.
                c = Mod(a, b);
                a = b;
                b = c;
            } while (c != 0);

            return a;
        }

        /// <summary>
        /// Test a 64-bit to see if it irreducible as a polynomial.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static bool Irreducable(ulong n)
        {
            // A zero constant term means x is a factor.
            if ((n & 1) == 0) return false;

            ulong parity_check = n;
            int nBitWidth = 0;
            for (int i = 32; i > 0; i >>= 1)
            {
                // Folds all 64 bits into bit 0, leaving the parity of the term count there. An
                // even count means n(1) = 0, so x + 1 is a factor.
                parity_check ^= (parity_check >> i);
                if ((n & ~((1UL << i + nBitWidth) - 1UL)) != 0)
                    nBitWidth += i;
            }

            if ((parity_check & 1) == 0) return false;

            ulong alpha = 2;

            // alpha becomes x^(2^i) mod n. A non-trivial gcd of n with x^(2^i) - x (XOR with 2,
            // i.e. x) shows a factor whose degree divides i, so checking up to half the degree is
            // enough. Example: n = 7 gives alpha = 3 and gcd(7, 1) = 1, so the result is true.
            for (int i = 1; i <= nBitWidth / 2; i++)
            {
                alpha = Mult(alpha, alpha, n);

                if (Gcd(n, alpha ^ 2) != 1)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Multiplies  two numbers of up to 64-bits, a and b, as polynomials 
        /// using modulus to create a polynomial, ie a(x)b(x) = ab(x) (mod modulus).
        /// Returns their product as an integer.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="modulus"></param>
        /// <returns></returns>
        public static UIntArb Mult(UIntArb a, UIntArb b, UIntArb modulus)
        {
            // first find the values of the high order bits
            // so we know where to start

            int modulusBitWidth = modulus.Degree();
            int aBitWidth = a.Degree();


            // Same Horner multiply as the ulong overload, using Degree() in place of the bit
            // search.
            UIntArb mult = (UIntArb)0;
            // set high bit
            UIntArb modHighBit = (UIntArb)1 << (modulusBitWidth);
            // set high bit
            UIntArb aHighBit = (UIntArb)1 << (aBitWidth);
            for (int i = 0; i <= aBitWidth; i++)
            {
                mult <<= 1; // Shift the result over 1
                // if the result now has coeff of x^64 (or where best place to modulo) set, add the modulus to become the lower 64-bits
                if ((mult & modHighBit) != (UIntArb)0)
                    mult ^= modulus;
                if ((a & aHighBit) != (UIntArb)0)  // See if the highest coefficient is a 1
                    mult ^= b; // If it is, add b to the result
                a <<= 1; // Loop in order of highest to lowest coeff.
            }
            return mult;
        }

        /// <summary>
        /// Taking one 64-bit # as a polynomial, 
        /// Divides it by the other mod 2 and returns the remainder.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static UIntArb Mod(UIntArb a, UIntArb b)
        {
            int i = 0;
            int aBitWidth = a.Degree();
            int bBitWidth = b.Degree();

            // Works on a clone of a, and the caller's value is returned unchanged only when a's
            // degree is below b's.
            UIntArb remain = a.Clone();

            for (i = aBitWidth; i >= bBitWidth; i--)
                if ((remain & (UIntArb)1 << (i)) != (UIntArb)0)
                    remain ^= (b << (i - bBitWidth));

            return remain;
        }
        /// <summary>
        /// Finds the greatest common denominator of two 64-bit numbers
        /// , a and b as polynomials.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static UIntArb Gcd(UIntArb a, UIntArb b)
        {
            UIntArb c;
            do
            {
                c = Mod(a, b);
                // Clones are taken so that a, b and c never share one instance between iterations.
                a = b.Clone();
                b = c.Clone();
            } while (c != (UIntArb)0);

            return a;
        }

        /// <summary>
        /// Test a 64-bit to see if it irreducible as a polynomial.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static bool Irreducable(UIntArb n)
        {
            if ((n & (UIntArb)1) == (UIntArb)0) return false;

            // Starts true and flips once for each word with an odd bit count, so it ends false
            // exactly when the total number of terms is odd.
            bool parity = true;
            int nBitWidth = n.Degree();
            // count up the bits.
            for (int i = 0; i < n.mArray.Length; i++)
            {
                ulong parity_check = n.mArray[i];
                for (int j = 32; j > 0; j >>= 1)
                {
                    parity_check ^= (parity_check >> j);
                }
                if ((parity_check & 1) != 0)
                {
                    parity = !parity;
                }
            }
            // An even number of terms means x + 1 divides n.
            if (parity) return false;

            UIntArb alpha = (UIntArb)2;

            // Same x^(2^i) test as the ulong overload, up to half of n's degree.
            for (int i = 1; i <= nBitWidth / 2; i++)
            {
                alpha = Mult(alpha, alpha, n);

                if (Gcd(n, alpha ^ (UIntArb)2) != (UIntArb)1)
                    return false;
            }

            return true;
        }
    }
}
