namespace Keysight.ModularInstruments.Core.Module
{
    /// <summary>
    /// The capture memory option an instrument is fitted with. The options are product
    /// specific; the core only stores the value it is given (AbstractCaptureMemoryManager).
    /// </summary>
    public enum MemoryOption
    {
    }
}
