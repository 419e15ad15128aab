namespace Keysight.ModularInstruments.Core.Utility
{
    public static class BitReverse
    {
        /// <summary>
        /// Reverses the bit order of a 16-bit number.
        /// </summary>
        public static short ReverseBits(short bitsToSwap)
        {
            // Bit 0 moves to bit 15 and so on, e.g. 0x0001 gives 0x8000, which is -32768 as a
            // short.
            short reversed = 0;                    // will contain reversed bits of a
            int mask = 0x8000;
            for (int i = 0; i < 16; i++)
            {
                if ((bitsToSwap & 0x01) == 0x01)   // check if current bit is set  
                    reversed = (short)(reversed | mask); // set current bit of reversed
                // Sign bits shifted in from the left never reach bit 0 within the 16 passes, so
                // negative inputs reverse correctly.
                bitsToSwap = (short)(bitsToSwap >> 1);         // move to next bit
                mask = mask >> 1;          // move to next bit
            }
            return (reversed);
        }

        private static readonly object mByteReverseLock = new object();
        private static byte[] mByteReverseLookup;

        /// <summary>
        /// Reverses the bit order of an 8-bit number.
        /// </summary>
        public static byte ReverseBits(byte bitsToSwap)
        {
            // Callers wait here until the table is fully built, so the read below never sees a
            // partly filled table.
            lock (mByteReverseLock)
            {
                if (mByteReverseLookup == null)
                {
                    mByteReverseLookup = new byte[256];
                    for (int value = 0; value < 0x100; value++)
                    {
                        byte reversed = 0;
                        for (byte mask = 0x80; mask > 0; mask >>= 1)
                        {
                            reversed >>= 1;
                            if ((value & mask) != 0) reversed |= 0x80;
                        }
                        mByteReverseLookup[value] = reversed;
                    }
                }
            }
            return mByteReverseLookup[bitsToSwap];
        }
    }
}
