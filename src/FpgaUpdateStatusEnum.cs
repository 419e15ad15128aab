namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Status of an FPGA firmware update.
    /// </summary>
    public enum FpgaUpdateStatusEnum
    {
        /// <summary>The update is still running (also returned on timeout).</summary>
        Working
    }
}
