/*
 * Holds a serializable name, size and modification time for one directory entry. Both constructors
 * set Version to 1, and the two-argument one stamps the local time at construction.
 */
using System;
using System.Reflection;

namespace Agilent.ModularInstruments.Core.FileSystem
{
    [Serializable, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class DirectoryItem : IDirectoryItem
    {
        public DirectoryItem(string name, int size)
        {
            Version = 1;
            Name = name;
            Size = size;
            LastModified = DateTime.Now;
        }

        public DirectoryItem(string name, int size, DateTime lastModified)
        {
            Version = 1;
            Name = name;
            Size = size;
            LastModified = lastModified;
        }

        /// <summary>
        /// Only the constructors set this, so every instance reports 1.
        /// </summary>
        public int Version { get; private set; }
        public string Name { get; private set; }
        public int Size { get; set; }
        public DateTime LastModified { get; set; }
    }
}
