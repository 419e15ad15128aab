/*
 * Holds one settable flag telling whether something is dirty.
 */
namespace Keysight.ModularInstruments.Core.Utility
{
    public interface IDirtyBit
    {
        bool IsDirty { get; set; }
    }
}
