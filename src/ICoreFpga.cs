using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// An FPGA on a board: its name, device ID, the version it runs, the oldest version the
    /// driver accepts, and the build date and description of its image.
    /// </summary>
    public interface ICoreFpga
    {
        /// <summary>
        /// Gets the name of the FPGA on its board (e.g. "FPGA").
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets the FPGA device ID, as read through JTAG.
        /// </summary>
        FpgaDeviceID DeviceID { get; set; }

        /// <summary>
        /// Gets the version of the running FPGA image.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets or sets the minimum FPGA version the driver supports.
        /// </summary>
        string MinimumVersion { get; set; }

        /// <summary>
        /// Gets the build date of the FPGA image.
        /// </summary>
        string BuildDate { get; }

        /// <summary>
        /// Gets a description of the FPGA image.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the FPGA versions available for this FPGA.
        /// </summary>
        string AvailableVersions { get; }

        /// <summary>
        /// Drops cached values so the next read goes back to the hardware.
        /// </summary>
        void Clear();
    }
}
