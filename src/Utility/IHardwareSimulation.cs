using Keysight.ModularInstruments.Common.IO;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// WriteNotify runs when a value is written, so the simulation can update its state.
    /// </summary>
    public interface IHardwareSimulation
    {
        /// <summary>
        /// Reset the hardware state to initial state
        /// </summary>
        void Reset();

        /// <summary>
        /// Untyped, so the simulation and the code that sets it must agree on the object's type.
        /// </summary>
        object ExpectedSignal { get; set; }

        /// <summary>
        /// This function is called when user wishes to write a value to hardware.
        /// </summary>
        /// <param name="session">Io.MockSession instance so that it can make a timer to simulate interruption</param>
        /// <param name="bar">Bar number</param>
        /// <param name="offset">Offset</param>
        /// <param name="arg">other arguments for simulation</param>
        /// <returns>No return value</returns>
        void WriteNotify( Common.IO.MockSession session, short bar, int offset, object arg );
    }
}
