/*
 * Wraps a sequence of slot numbers for test records. It gives bounds-checked access by index and a
 * bracketed text form used in messages and logs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Keysight.ModularInstruments.InternalTest;

namespace Keysight.ModularInstruments.Core.InternalTest
{
    public class Slots : ISlots
    {
        private const int INVALID_SLOT = -1;

        public Slots(IEnumerable<int> slots)
        {
            mSlots = slots;
        }

        /// <summary>
        /// Returns -1 for a null sequence or an out-of-range index. Count and ElementAt walk the
        /// stored sequence on every call.
        /// </summary>
        public int this[int index]
        {
            get
            {
                if (mSlots != null && index >= 0 && index < mSlots.Count())
                    return mSlots.ElementAt(index);
                return INVALID_SLOT;
            }
        }

        /// <summary>
        /// Joins the slots with '&amp;', e.g. [3&amp;4]. An empty or null sequence gives [].
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder("[");
            if (mSlots != null)
            {
                foreach (var slot in mSlots)
                    result.Append(slot).Append("&");
                if (result.Length > 1)
                    result.Length -= 1;
            }
            result.Append("]");
            return result.ToString();
        }

        private readonly IEnumerable<int> mSlots;
    }
}
