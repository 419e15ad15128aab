namespace Keysight.ModularInstruments.Core.Memory
{
    /// <summary>
    /// The kind of access a memory block allows.
    /// </summary>
    public enum MemoryAccessType
    {
        /// <summary>
        /// The memory can be read and written.
        /// </summary>
        ReadWrite
    }
}
