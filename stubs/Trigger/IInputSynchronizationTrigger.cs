// Stand-in for the Trigger library's input synchronization trigger interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Routes a named input line onto a hardware trigger; settings are staged and written by
    /// Apply.
    /// </summary>
    public interface IInputSynchronizationTrigger
    {
        /// <summary>Name of this route.</summary>
        string Name { get; }

        /// <summary>Name of the input line used.</summary>
        string Source { get; set; }

        /// <summary>Type of the selected line.</summary>
        string TriggerType { get; }

        /// <summary>True while the route is enabled.</summary>
        bool Enabled { get; set; }

        /// <summary>Polarity of the input.</summary>
        TriggerPolarity Polarity { get; set; }

        /// <summary>Input termination.</summary>
        TriggerTermination Termination { get; set; }

        /// <summary>Level or pulsed mode.</summary>
        TriggerMode Mode { get; set; }

        /// <summary>Input threshold in volts.</summary>
        double Threshold { get; set; }

        /// <summary>Hardware id of the line while the route is enabled.</summary>
        LogicalTrigger TriggerId { get; }

        /// <summary>Hold-off in seconds.</summary>
        double HoldOff { get; set; }

        /// <summary>Writes the staged settings to the line.</summary>
        void Apply();
    }
}
