// Stand-in for the MultiInstrument library's multi-module instrument interface (outside assembly, not available here).
using Keysight.ModularInstruments.Core;

namespace Keysight.ModularInstruments.MultiInstrument
{
    /// <summary>
    /// An instrument composed of several modules, found by name.
    /// </summary>
    public interface IMultiInstrument
    {
        /// <summary>Comma-delimited list of the module names.</summary>
        string GetModules();

        /// <summary>The module the instrument is built around.</summary>
        IModule PrimaryModule { get; }

        /// <summary>Finds a module by name.</summary>
        IModule GetModule(string name);

        /// <summary>Finds the service of a module by name.</summary>
        IModuleService GetModuleService(string name);

        /// <summary>Finds an instrument by name.</summary>
        IInstrument GetInstrument(string name);
    }
}
