using System;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.FileSystem
{
	/// <summary>
	/// A file system may contain files or other file systems. This interface represents a single file or a single file system.
	/// </summary>
	#pragma warning disable 1591
	[System.Reflection.Obfuscation(Exclude = true)]
	#pragma warning restore 1591
	public interface IDirectoryItem
	{
		/// <summary>
		/// Version number of the item
		/// </summary>
		int Version { get;}

		/// <summary>
		/// Name of the item
		/// </summary>
		string Name { get;}

		/// <summary>
		/// Size in bytes of the item.
		/// In the case of a nested file system, Size may be the sum of the sizes of the enclosed items plus the overhead of the current file system.
		/// </summary>
		int Size { get; set; }

		/// <summary>
		/// The time that the file was last modified/written
		/// </summary>
		DateTime LastModified { get; set; }

		/// <summary>
		/// Compare this item to another item. In most cases object should be an IDirectoryItem, in which case the comparison should return
		/// equivalent results to string compare of the Name properties
		/// </summary>
		int CompareTo(object obj);
	}

	/// <summary>
	/// API for catalog-based filesystem component.
	/// </summary>
	public interface IFileSystem
	{
		/// <summary>name of filesystem (BitFile, microcode, etc) for reporting on errors</summary>
		string Name { get; }

		/// <summary>load filesystem from back store into cache</summary>
		void LoadFromBackingStore();

		/// <summary>store filesystem from cache to back store</summary>
		void StoreToBackingStore();

		/// <summary>
		/// True if cached file system has been modified
		/// </summary>
		bool IsDirty { get; }

		/// <summary>return catalog (generic list of FileInformation) for live data API access</summary>
		List<IDirectoryItem> Catalog { get; }

		/// <summary>
		/// Find all files whose name matches the supplied regular expression (c.f. System.Text.RegularExpressions)
		/// </summary>
		List<IDirectoryItem> FindFiles(string FilenameRegex);

		/// <summary>
		/// How much space is unused - this is directly used for error checking and limits, so the value should be adjusted
		/// for filesystems gradually during write operations. i.e., do not reload catalog info from filesystem
		/// every time property is accessed, and never do it during a write operation.
		/// </summary>
		int AvailableCapacity { get; }

		/// <summary>
		/// TotalCapacity possible for filesystem (used by error-checking)
		/// </summary>
		int TotalCapacity { get; }

		/// <summary>
		/// Check if file exists in the system
		/// </summary>
		bool Exists( string Filename);

		/// <summary>void check if file exists</summary>
		void Remove( string Filename );

		/// <summary>wrap in exception handling - if first write fails, mark allocations dirty
		/// </summary>
		void Write(string Filename, byte[] Contents);

		/// <summary>
		/// Returns the whole file contents; the wrapping implementation decides what happens when
		/// Filename does not exist.
		/// </summary>
		byte[] Read( string Filename );

		/// <summary>
		/// Report error messages to owner supplied event handler
		/// </summary>
		event Keysight.ModularInstruments.Core.Utility.CoreErrorEventHandler ErrorOccurred;
	}
}
