// Stand-in for the InternalTest library's slot list interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>
    /// Slots a test record refers to.
    /// </summary>
    public interface ISlots
    {
        /// <summary>Slot at the given position.</summary>
        int this[int index] { get; }
    }
}
