// Stand-in for the Trigger library's output synchronization trigger interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// Routes a trigger source onto a named output line; settings are staged and written by
    /// Apply.
    /// </summary>
    public interface IOutputSynchronizationTrigger
    {
        /// <summary>Name of this route.</summary>
        string Name { get; }

        /// <summary>Source driving the output.</summary>
        TriggerSource TriggerSource { get; set; }

        /// <summary>Name of the output line used.</summary>
        string Destination { get; set; }

        /// <summary>True while the route is enabled.</summary>
        bool Enabled { get; set; }

        /// <summary>True to invert the output.</summary>
        bool Invert { get; set; }

        /// <summary>Pulse width in seconds.</summary>
        double PulseWidth { get; set; }

        /// <summary>Level or pulsed mode.</summary>
        TriggerMode Mode { get; set; }

        /// <summary>The output line found by the last Apply.</summary>
        IOutputTrigger Trigger { get; }

        /// <summary>Writes the staged settings to the line.</summary>
        void Apply();
    }
}
