namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// A set of fixture loss tables (offset in dB against frequency in Hz), each known by a
    /// name, one of which is active.
    /// </summary>
    public interface IFixtureLoss
    {
        /// <summary>
        /// Name of the active table; setting it selects a table already loaded or set.
        /// </summary>
        string TableName { get; set; }

        /// <summary>
        /// Returns the offset of the active table at a frequency.
        /// </summary>
        /// <param name="Frequency">Frequency in Hz</param>
        /// <param name="Offset">The offset</param>
        /// <returns>True if an offset was computed from the active table</returns>
        bool GetOffset(double Frequency, out double Offset);

        /// <summary>
        /// Loads a table from a file and makes it active.
        /// </summary>
        /// <param name="filePath">The file</param>
        /// <returns>The name of the loaded table</returns>
        string Load(string filePath);

        /// <summary>
        /// Saves the active table to a file.
        /// </summary>
        /// <param name="filePath">The file</param>
        void Save(string filePath);

        /// <summary>
        /// Sets the active table from frequency and offset vectors, under a name.
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <param name="frequency">Frequencies in Hz</param>
        /// <param name="offset">Offsets, one per frequency</param>
        void SetTable(string tableName, double[] frequency, double[] offset);

        /// <summary>
        /// Returns the active table.
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <param name="frequency">Frequencies in Hz</param>
        /// <param name="offset">Offsets, one per frequency</param>
        void GetTable(out string tableName, out double[] frequency, out double[] offset);

        /// <summary>
        /// Empties and disables the active table.
        /// </summary>
        void Clear();

        /// <summary>
        /// Clears the active table and forgets every loaded table.
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Computes a flatness list (power ratios relative to the carrier) over evenly spaced
        /// frequencies.
        /// </summary>
        /// <param name="startFrequency">First frequency in Hz</param>
        /// <param name="frequencyStep">Frequency step in Hz</param>
        /// <param name="rfCarrierFreq">Carrier frequency in Hz</param>
        /// <param name="nPoints">Number of points</param>
        /// <param name="flatnessArray">The list</param>
        /// <returns>True if the active table covers the span</returns>
        bool GetOffsetList(double startFrequency, double frequencyStep, double rfCarrierFreq, int nPoints, ref object flatnessArray);
    }
}
