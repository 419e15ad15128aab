namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Arguments of a hardware event raised by an instrument.
    /// </summary>
    public interface IHardwareEventArgs
    {
        /// <summary>
        /// Gets the type of hardware event that has occurred.
        /// </summary>
        object Type { get; }

        /// <summary>
        /// Gets the text message describing the hardware event.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Gets the custom argument object of the event, if any.
        /// </summary>
        object Arguments { get; }
    }
}
