using System;
using System.Reflection;

namespace Agilent.ModularInstruments.Core.FileSystem
{
    /// <summary>
    /// Name and Version are read-only. Callers can set Size and LastModified.
    /// </summary>
    [Obfuscation(Exclude=true, ApplyToMembers=true)]
    public interface IDirectoryItem
    {
        /// <summary>
        /// Specifies why version number this file is supported on the given module.
        /// </summary> 
        int Version { get; }

        /// <summary>
        /// The name of the file.
        /// Legal file names are between 1 and 11 characters, containing only the standard 
        /// ASCII ranges [a-zA-Z0-9_.]
        /// </summary> 
        string Name { get; }

        /// <summary>
        /// The size of the file in bytes.
        /// To change this maintain  64 byte aligned file sizes, unless you know what you are
        /// doing.
        /// </summary> 
        int Size { get; set; }

        /// <summary>
        /// Last modified date of the file. Idicates when this file was changed on the
        /// file system.
        /// </summary> 
        DateTime LastModified { get; set; }
    } 
}
