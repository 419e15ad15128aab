namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Handles a hardware event raised by an instrument.
    /// </summary>
    /// <param name="sender">The instrument that raised the event.</param>
    /// <param name="args">The event arguments.</param>
    public delegate void HardwareEventHandler(IInstrument sender, IHardwareEventArgs args);
}
