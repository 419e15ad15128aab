namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Events a module can signal. Each module maps the ones it supports onto its own event bit
    /// fields; All stands for every event and is accepted only where a call says so.
    /// </summary>
    public enum ModuleEvent
    {
        /// <summary>
        /// Every event.
        /// </summary>
        All,

        /// <summary>
        /// A bus error was detected.
        /// </summary>
        BusError,

        /// <summary>
        /// An internal error was detected.
        /// </summary>
        InternalError,

        /// <summary>
        /// The watchdog timed out.
        /// </summary>
        WatchdogTimeout,

        /// <summary>
        /// The watchdog was commanded.
        /// </summary>
        WatchdogCommand,

        /// <summary>
        /// A simulated event raised by software.
        /// </summary>
        Simulated
    }
}
