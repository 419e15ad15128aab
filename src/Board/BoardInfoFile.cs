using Keysight.ModularInstruments.Core.Flash;

namespace Keysight.ModularInstruments.Core.Board
{
    /// <summary>
    /// File IDs of the board information files in the nonvolatile file system; each has the
    /// number of the matching NonvolatileFileID.
    /// </summary>
    public enum BoardInfoFile
    {
        /// <summary>
        /// The board serial number.
        /// </summary>
        SerialNumber = (int)NonvolatileFileID.SerialNumber,

        /// <summary>
        /// The board version.
        /// </summary>
        BoardVersion = (int)NonvolatileFileID.BoardVersion,

        /// <summary>
        /// Free-text notes.
        /// </summary>
        Notes = (int)NonvolatileFileID.Notes,

        /// <summary>
        /// The maximum recorded temperature.
        /// </summary>
        MaxTemperature = (int)NonvolatileFileID.MaximumTemperature,

        /// <summary>
        /// The module serial number (obsolete, kept for old boards).
        /// </summary>
        ModuleSerialNumber = (int)NonvolatileFileID.ObsoleteModuleSerialNumber,

        /// <summary>
        /// A backup of the model number.
        /// </summary>
        ModelNumberBackup = (int)NonvolatileFileID.ModelNumberBackup
    }
}
