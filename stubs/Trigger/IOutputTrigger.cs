// Stand-in for the Trigger library's output trigger line interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// A trigger line that can drive a trigger, found by its name.
    /// </summary>
    public interface IOutputTrigger
    {
        /// <summary>Name of the line.</summary>
        string Name { get; }

        /// <summary>Duration of the output trigger in seconds.</summary>
        double Duration { get; set; }

        /// <summary>True to invert the output.</summary>
        bool Invert { get; set; }
    }
}
