namespace Keysight.ModularInstruments.Core.Flash
{
	/// <summary>
	/// API for reading Flash ID of device attached to FPGA Master.
	/// </summary>
	internal delegate void UniqueFlashIDDelegate( out long id );

	/// <summary>
	/// Reads a region of the flash starting at the specified address.
	/// </summary>
	internal delegate void ReadRegionAddrDelegate( uint regionAddr, uint numberOfBytes, out byte[] buffer );

	/// <summary>
	/// Reads numberOfBytes from a current position held by the implementation, unlike the Addr
	/// variant, which takes an explicit start address.
	/// </summary>
	internal delegate void ReadRegionDelegate( uint numberOfBytes, out byte[] buffer );

	/// <summary>
	/// Writes all of data starting at regionAddr; the byte count comes from the length of the
	/// array.
	/// </summary>
	internal delegate void WriteRegionAddrDelegate( uint regionAddr, byte[] data );

	/// <summary>
	/// Writes at a position held by the implementation; the byte count comes from the length of
	/// data.
	/// </summary>
	internal delegate void WriteRegionDelegate( byte[] data );

	/// <summary>
	/// IdCode selects which device ID field to read, and the value comes back through data.
	/// </summary>
	internal delegate void ReadDeviceIDInfoDelegate( int IdCode, out int data );

	/// <summary>
	/// Flash memory device ID constants.
	/// </summary>
	public enum eNumonyxFlash
	{
		/// <summary>
		/// Size of the flash.
		/// </summary>
		FlashSize_Bytes = 0x1000000,
		/// <summary>
		/// Block size in bytes.
		/// </summary>
		blockSize128K = 0x20000,
		/// <summary>
		/// Block size in bytes.
		/// </summary>
		blockSize32K = 0x8000,
		/// <summary>
		/// Total number 128K blocks.
		/// </summary>
		blockCount128K = 127,
		/// <summary>
		/// Total number 32K blocks in Boot sector Only.
		/// </summary>
		blockCount32K = 4,
	}//eNumonyxFlash


	/// <summary>
	/// Flash memory read or write mode.
	/// </summary>
	internal enum ReadWriteMode
	{
		/// <summary>
		/// Two-state direction flag; read is 0 and write is 1.
		/// </summary>
		read, write
	}
}
