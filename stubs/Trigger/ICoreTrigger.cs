// Stand-in for the Trigger library's core trigger line interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// One hardware trigger line of a module. A line can serve as input or output, so it is both
    /// an <see cref="IInputTrigger"/> and an <see cref="IOutputTrigger"/>; Duration comes from the
    /// latter.
    /// </summary>
    public interface ICoreTrigger : IInputTrigger, IOutputTrigger
    {
        /// <summary>Direction the line is used in.</summary>
        TriggerDirection Direction { get; set; }

        /// <summary>Minimum and maximum duration, in seconds.</summary>
        double[] DurationLimits { get; }

        /// <summary>True while the line is enabled.</summary>
        bool Enabled { get; set; }

        /// <summary>Input termination.</summary>
        TriggerTermination InputTermination { get; set; }

        /// <summary>Level or pulsed mode.</summary>
        TriggerMode Mode { get; set; }

        /// <summary>True while the output driver is on.</summary>
        bool OutputDriveEnabled { get; set; }

        /// <summary>Source driving the line as an output.</summary>
        TriggerSource OutputPortSource { get; set; }

        /// <summary>Polarity of the line.</summary>
        TriggerPolarity Polarity { get; set; }

        /// <summary>PXI backplane line selected.</summary>
        PxiTrigger PxiTriggerSelect { get; }

        /// <summary>Input threshold in volts.</summary>
        double Threshold { get; set; }

        /// <summary>Hardware id of the line.</summary>
        LogicalTrigger TriggerId { get; }

        /// <summary>Kind of line, e.g. one starting with "Pxi" for backplane lines.</summary>
        string TriggerType { get; }
    }
}
