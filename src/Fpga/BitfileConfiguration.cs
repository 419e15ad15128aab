using System;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Fpga
{
	#region Delegate definitions for trace output for debugging purposes
	/// <summary>
	/// Delegate for a function to write an error message
	/// </summary>
	/// <param name="ex"></param>
	public delegate void ExceptionOccurredInBackGroundThreadDelegate(Exception ex);

	/// <summary>
	/// Delegate for a function to write an progress message
	/// </summary>
	public delegate void BitFileWriteProgressDelegate(string descriptionOfOperation, int numberOfBytesProgrammed, int totalBytesToProgram);

	/// <summary>
	/// Delegate for a function to write a 'programmingFinished' message
	/// </summary>
	public delegate void BitFileWriteFinishedDelegate(int numberOfBytesProgrammed, double programmingTime_sec, Exception error);

	/// <summary>
	/// Delegate for a function to write a bit array
	/// </summary>
	public delegate void BitArrayWriteDelegate(byte[] bitArray, bool bFileIsEmpty);

	/// <summary>
	/// Delegate for a cleanup function
	/// </summary>
	public delegate void CleanupDelegate();
	#endregion

	/// <summary>
	/// How should the data stream be swapped / bit-rotated
	/// </summary>
	public enum DataSwapping
	{
		/// <summary>
		/// Treated as the byte order as given, so the stream is passed through unchanged.
		/// </summary>
		None,
		/// <summary>
		/// Swaps the two bytes in each 16-bit word, so the stream length should be a multiple of 2.
		/// </summary>
		Endian16bitSwap,
		/// <summary>
		/// Reverses byte order in each 32-bit word, so the stream length should be a multiple of 4.
		/// </summary>
		Endian32bitSwap,
		/// <summary>
		/// Reverses bit order within each byte.
		/// </summary>
		BitReversing8Bits,
		/// <summary>
		/// Reverses bit order across each 16-bit unit.
		/// </summary>
		BitReversing16Bits,
		/// <summary>
		/// Reverses bit order across each 32-bit unit.
		/// </summary>
		BitReversing32Bits
	};
}
