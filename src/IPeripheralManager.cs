using Keysight.ModularInstruments.Core.Peripherals;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Lists a module's built-in peripherals and its memory blocks.
    /// </summary>
    public interface IPeripheralManager
    {
        /// <summary>
        /// Gets the number of peripherals.
        /// </summary>
        int PeripheralCount { get; }

        /// <summary>
        /// Gets the name of the peripheral at Index, or an empty string for an invalid index.
        /// </summary>
        string GetPeripheralName(int Index);

        /// <summary>
        /// Gets the peripherals.
        /// </summary>
        IPeripheralApi[] Peripherals { get; }

        /// <summary>
        /// Gets the number of memory blocks.
        /// </summary>
        int MemoryBlockCount { get; }

        /// <summary>
        /// Gets the name of the memory block at Index, or an empty string for an invalid index.
        /// </summary>
        string GetMemoryBlockName(int Index);

        /// <summary>
        /// Gets the memory blocks.
        /// </summary>
        IMemoryBlock[] MemoryBlocks { get; }
    }
}
