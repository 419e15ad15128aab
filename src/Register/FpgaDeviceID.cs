namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// FPGA device, by the device code its JTAG IDCODE reports (IDCODE with the top four version
    /// bits cleared).
    /// </summary>
    public enum FpgaDeviceID
    {
        /// <summary>No valid device (for example, a board without FPGAs).</summary>
        INVALID = -1,

        /// <summary>Device not known.</summary>
        Unknown = 0,
    }
}
