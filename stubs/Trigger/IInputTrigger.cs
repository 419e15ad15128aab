// Stand-in for the Trigger library's input trigger line interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>
    /// A trigger line that can receive a trigger, found by its name.
    /// </summary>
    public interface IInputTrigger
    {
        /// <summary>Name of the line.</summary>
        string Name { get; }
    }
}
