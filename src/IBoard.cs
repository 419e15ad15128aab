namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// A board of a module (carrier, plug-in or mezzanine) and the FPGAs it carries.
    /// </summary>
    public interface IBoard
    {
        /// <summary>
        /// Gets the name of the board.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the number of FPGAs on the board.
        /// </summary>
        int FpgaCount { get; }

        /// <summary>
        /// Gets the FPGAs on the board.
        /// </summary>
        ICoreFpga[] Fpgas { get; }
    }
}
