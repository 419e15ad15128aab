using System;

namespace Keysight.ModularInstruments.Core.Flash
{
	/// <summary>
	/// Mapping of the flash memory blocks to their functions.
	/// </summary>
	public enum FlashBlocks
	{
		/// <summary>
		/// Blocks reserved for common carrier bit file.
		/// </summary>
		BlocksReservedForCommonCarrierBitFile = 32,

		/// <summary>
		/// Blocks reserved for milli-module and digitizer carrier bit file.
		/// </summary>
		BlocksReservedForModAndDigitizerCarrierBitFile = 64,

		/// <summary>
		/// Blocks reserved for eiger carrier bit file.
		/// </summary>
		BlocksReservedForEigerCarrierBitFile = 64,

		/// <summary>
		/// Block 127, 0x7F000000 - Secure settings
		/// </summary>
		BlockNumSecureSettings = 127,

		/// <summary>
		/// Block 128, 0x80000000 - Carrier board type and other info
		/// </summary>
		BlockNumBoardInfoCarrier = 128,

		/// <summary>
		/// Block 129, 0x80800000 - License keys
		/// </summary>
		BlockNumLicenseStore = 129,

		/// <summary>
		/// Block 130, 0x81000000 - A backup of writeonce contents (one-time write per instrument, generally
		/// includes MAC addresses and similar unique info) which get written to 127 blocak above
		/// </summary>
		BlockNumSecureSettingsBackup = 130,

		/// <summary>
		/// The starting flash memory block for the factory calibration.
		/// </summary>
		StartBlockFactoryCal = 118,
		/// <summary>
		/// The starting flash memory block for the user calibration.
		/// </summary>
		StartBlockUserCal = 110,
		/// <summary>
		/// The total number of blocks reserved for a calibration.
		/// </summary>
		NumCalBlocks = 8,

		/// <summary>
		/// The starting flash memory block for the factory calibration.
		/// </summary>
		StartBlockFactoryCalDownConverter = 14,
		/// <summary>
		/// The starting flash memory block for the user calibration.
		/// </summary>
		StartBlockUserCalDownConverter = 70,
		/// <summary>
		/// The total number of blocks reserved for a calibration.
		/// </summary>
		NumCalBlocksDownConverter = 56,

		/// <summary>
		/// Blocks reserved for the plug-in bit file.
		/// </summary>
		BlocksReservedForPlugInBitFile = 4,

		/// <summary>
		/// Block 31 sits just below the common carrier bit file region, which starts at block 32.
		/// </summary>
		BoardInfoPlugInBlockNum = 31
	};

	/// <summary>
	/// Specifies whether a nonvolatile file is text or binary.
	/// </summary>
	public enum NonvolatileFileType
	{
		/// <summary>
		/// Nonvolatile file contains text.
		/// </summary>
		String,
		/// <summary>
		/// Nonvolatile file contains binary.
		/// </summary>
		Binary,
		/// <summary>
		/// Nonvolatile file contains text; the same value as String.
		/// </summary>
		Text = String
	};

	/// <summary>
	/// Unique identifier for each file in the nonvolatile file system.
	/// </summary>
	public enum NonvolatileFileID
	{
		/// <summary>
		/// Members are numbered implicitly from 0 in declaration order, so new IDs go after
		/// ModuleSpecific to keep the stored IDs of existing files stable.
		/// </summary>
		SerialNumber,
		BoardVersion,
		Notes,
		MaximumTemperature,
		ObsoleteModuleSerialNumber,
		LicenseStore,
		User,
		SecureSettings,
		SecureSettingsBackup,
		ModelNumberBackup,
		Counters,
		ModuleSpecific
	}

	/// <summary>
	/// Interface to the nonvolatile file system. 
	/// </summary>
	public interface INonvolatileFileSystem
	{
		/// <summary>
		/// Return true if the specified file is included in the file system.
		/// </summary>
		/// <param name="fileID">An integer specifying the file in the format NNFB, where
		/// NN = file block of 0x7F000000, 80000000, or 81000000, F = file ID and
		/// B = block number.</param>
		bool IsIncluded(int fileID);

		/// <summary>
		/// Return the type of the specified file.
		/// </summary>
		/// <param name="fileID">File identifier.</param>
		/// <returns>NonvolatileFileType.String or NonvolatileFileType.Binary</returns>
		NonvolatileFileType FileType(int fileID);

		/// <summary>
		/// Return the size of the specified file in bytes.
		/// </summary>
		/// <param name="fileID">File identifier.</param>
		int FileSize(int fileID);

		/// <summary>
		/// Read a file and return its contents as a string.
		/// </summary>
		/// <param name="fileID">File identifier.</param>
		/// <returns>File contents as a string.</returns>
		string ReadFileAsString(int fileID);

		/// <summary>
		/// Read a file and return its contents as a byte array.  If the file does not
		/// exist, a byte array of length zero is returned.
		/// </summary>
		/// <param name="fileID">File identifier.</param>
		/// <returns>File contents as a byte array.</returns>
		byte[] ReadFileAsBinary(int fileID);

		/// <summary>
		/// Write the specified string to the specified file.  The file is created
		/// if it does not already exist.
		/// </summary>
		/// <param name="fileID">File identifier.</param>
		/// <param name="dataToWrite">String data to write to the file.</param>
		void WriteFile(int fileID, string dataToWrite);

		/// <summary>
		/// Write the specified byte array to the specified file.  The file is created
		/// if it does not already exist.
		/// </summary>
		/// <param name="fileID">File identifier.</param>
		/// <param name="dataToWrite">Binary data to write to the file.</param>
		void WriteFile(int fileID, byte[] dataToWrite);

		/// <summary>
		/// Read the file with the specified index as a byte array.
		/// </summary>
		/// <param name="fileIndex">File index; its number is the file identifier.</param>
		/// <returns>File contents as a byte array.</returns>
		byte[] ReadFileAsBinary(NonvolatileFileIndex fileIndex) { return ReadFileAsBinary((int)fileIndex); }

		/// <summary>
		/// Write the specified byte array to the file with the specified index.
		/// </summary>
		/// <param name="fileIndex">File index; its number is the file identifier.</param>
		/// <param name="dataToWrite">Binary data to write to the file.</param>
		void WriteFile(NonvolatileFileIndex fileIndex, byte[] dataToWrite) { WriteFile((int)fileIndex, dataToWrite); }

		/// <summary>
		/// Return a catalog of the files of the specified type.
		/// </summary>
		/// <param name="fileType">NonvolatileFileType.String or NonvolatileFileType.Binary</param>
		/// <returns>File catalog as a string.</returns>
		string Catalog(NonvolatileFileType fileType, string eol="\n");

		/// <summary> 
		/// Searches the filesystem for a file with the given name.
		/// </summary>
		/// <param name="name">Name of file to find.</param>
		/// <returns>File ID of the named file, or -1 if not found.</returns>
		int Find(string name);
	};
}
