using Keysight.ModularInstruments.Core.Status;
using Keysight.ModularInstruments.Common.Tools;
using Keysight.ModularInstruments.Interfaces.CoreModules;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Groups services shared by one session: instance ids, shared resources, the error log, status
    /// events and an application object.
    /// </summary>
    public interface IApiSession
    {
        /// <summary>
        /// Generate an unique instance id
        /// Every time this method is called, it will return an increased number based on 
        /// argument ModulType, that mean less 50% possibility of duplicating to any 
        /// already generated instance number.
        /// </summary>
        /// <param name="ModuleType">Module type, an instance identifier of the instrument</param>
        /// <returns>Unique id</returns>
        int GenerateInstanceId( int ModuleType );

        /// <summary>
        /// The access of the shared resources. 
        /// </summary>
        object SharedResources { get; }

        /// <summary>Gets the error log.</summary>
        IErrorLog ErrorLog { get; }

        IStatusEvents StatusEvents { get; }

        /// <summary>
        /// Settable and untyped, so any object may be stored and callers cast on read.
        /// </summary>
        object ApplicationObject { get; set; }

    }
}
