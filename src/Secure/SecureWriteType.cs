namespace Keysight.ModularInstruments.Core.Secure
{
    /// <summary>
    /// The nature of a secure settings write, which decides which pending changes it may carry
    /// and which authorization it needs.
    /// </summary>
    public enum SecureWriteType
    {
        /// <summary>
        /// Public settings only; no authorized setting may change. Needs no authorization.
        /// </summary>
        UNRESTRICTED,

        /// <summary>
        /// Only the serial number may change among the authorized settings.
        /// </summary>
        RESTRICTED,

        /// <summary>
        /// Component level repair; everything but the manufacturing number may change.
        /// </summary>
        COMPONENT_LEVEL,

        /// <summary>
        /// Serial number and hardware options may change, each with its licence.
        /// </summary>
        OVERWRITE_SERIAL_NUMBER,

        /// <summary>
        /// Calibration; all changes are allowed.
        /// </summary>
        CALIBRATION,

        /// <summary>
        /// Calibration with upgrade; all changes are allowed.
        /// </summary>
        CALIBRATION_UPGRADE
    }
}
