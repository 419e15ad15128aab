/*
 * Wraps one settable changed flag, false by default unless a starting value is passed.
 */
namespace Keysight.ModularInstruments.Core.Utility
{
    public class DirtyBit : IDirtyBit
    {
        public DirtyBit()
        {
            IsDirty = false;
        }

        public DirtyBit(bool isDirty)
        {
            IsDirty = isDirty;
        }

        public bool IsDirty { get; set; }

    }
}
