using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using System.Diagnostics.CodeAnalysis;

namespace Keysight.ModularInstruments.Core.Flash
{
    /// <summary>
    /// Base for flash readers and writers over a block range of one flash device. All position and
    /// size bookkeeping lives in the FlashMemRegion; this class only adds the device reference.
    /// </summary>
    public class FlashReaderWriterBase
    {

        // FlashMemRegion is an all-in-one class contain all common field
        // of FlashWriter and FlashStream 
        protected FlashMemRegion mFMR;

        // Flash efficient read-write: do NOT store buffer as a member variable.  
        // It's a shared resource, so pass it around as an argument to methods.

        protected AbstractFlash mFlash;


        /// <summary>
        /// Assumes FLash is just an ordinary (non-extended address) flash
        /// </summary>
        /// <param name="flash"></param>
        /// <param name="startingBlock">block number (zero-based)</param>
        /// <param name="numberOfBlocks"></param>
        public FlashReaderWriterBase(
            AbstractFlash flash,
            uint startingBlock,
            uint numberOfBlocks)
        : this(flash, startingBlock, numberOfBlocks, 0)
        {
        }


        /// <summary>
        /// Can be equipped for an extended address Flash (a flash greater than 64 MB(
        /// </summary>
        /// <param name="flash"></param>
        /// <param name="startingBlock">block number (zero-based)</param>
        /// <param name="numberOfBlocks"></param>
        /// <param name="extendedAddress">Calculated and recorded in #define</param>
        public FlashReaderWriterBase(
            AbstractFlash flash,
            uint startingBlock,
            uint numberOfBlocks,
            int extendedAddress)
        {
            // The region is built from the block range, so its byte size and command start address
            // follow the block sizes the flash reports.
            mFMR = new FlashMemRegion(
                startingBlock,
                numberOfBlocks,
                extendedAddress,
                flash);

            this.mFlash = flash; // Other than mFMR this is the only common feild in class FlashWriterBase
        }


        /// <summary>
        /// Size of the whole region in bytes, taken from the FlashMemRegion.
        /// </summary>
        public uint RegionSize_Bytes
        {
            get 
            {
                return mFMR.RegionSize_Bytes;
            }
        }


        public uint RegionSize_32BitWords
        {
            get 
            {
                return mFMR.RegionSize_32BitWords;
            }
        }


        /// <summary>
        /// Address at which flash commands for this region start.
        /// </summary>
        public uint RegionBeginningCmdAddr
        {
            get 
            { 
                return mFMR.RegionBeginningCmdAddr; 
            }
        }
    }
}
