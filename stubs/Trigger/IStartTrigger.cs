// Stand-in for the Trigger library's start trigger interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Start trigger with delay, timeout and timeout mode.
    /// </summary>
    public interface IStartTrigger
    {
        /// <summary>Delay in seconds.</summary>
        double TriggerDelay { get; set; }

        /// <summary>What happens when the timeout elapses.</summary>
        TriggerTimeoutMode TimeoutMode { get; set; }

        /// <summary>Timeout.</summary>
        int Timeout { get; set; }
    }
}
