using System;
using System.Reflection;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.FileSystem
{
    /// <summary>
    /// Defines an entry in the fileystem catalog that specifies the name and size of all files.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class DirectoryItem : IComparable, IDirectoryItem
    {
        /// <summary>
        /// Stored in each serialized entry through the Version property.
        /// </summary>
        internal const int CURRENT_VERSION = 1;

        /// <summary>
        /// Constructor without timestamp.
        /// </summary>
        public DirectoryItem(string name, int size)
        {
            Version = CURRENT_VERSION;

            Name = name;
            Size = size;
            // Uses local time, which FindFiles sorts by to put the newest first.
            LastModified = DateTime.Now;
        }

        /// <summary>
        /// Constructor with timestamp.
        /// </summary>
        public DirectoryItem(string name, int size, System.DateTime lastModified)
        {
            Version = CURRENT_VERSION;

            Name = name;
            Size = size;
            LastModified = lastModified;
        }

        /// <summary>
        /// The structure version.
        /// </summary>
        public int Version { get; private set; }

        /// <summary>
        /// The name of file (used as key).
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The size of the file
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Timestamp of last modification
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Simple comparer (only based on the name - equality of the rest is untested).
        /// </summary>
        public int CompareTo(object obj)
        {
            // Only names are compared, with culture-sensitive ordering; a null obj throws
            // NullReferenceException when the message is built.
            DirectoryItem right = obj as DirectoryItem;

            if (right == null)
            {
                throw new NotImplementedException(string.Format("Comparison of DirectoryItem to {0} not implemented", obj.GetType()));
            }
            return String.Compare(Name, right.Name, StringComparison.InvariantCulture);
        }
    }
}
