/*
 * Supplies FPGA build date and description by reading bit-file information from flash through the
 * object passed to the constructor, while version handling comes from CoreFpga via the forwarded
 * bit fields. Each getter re-reads flash on every call when that object and its Flash are
 * non-null, then stores the result in the inherited field. Otherwise it returns the last stored
 * value, or an empty string.
 */
using System;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Fpga
{
    public class CommonFpga : CoreFpga
    {
        private readonly AbstractFpgaBitFile mFpgaBitFileFlash;

        public CommonFpga(string name, IBitField versionFieldMajor, IBitField versionFieldMinor, IBitField versionFieldRev, string minimumVersion, AbstractFpgaBitFile bitFileDelegate)
            : base (name, versionFieldMajor, versionFieldMinor, versionFieldRev, minimumVersion)
        {
            mFpgaBitFileFlash = bitFileDelegate;
        }

        public override string BuildDate
        {
            get
            {
                if (mFpgaBitFileFlash != null && mFpgaBitFileFlash.Flash != null)
                {
                    string bitfileBuildDate, bitfileBuildTime;
                    mFpgaBitFileFlash.ReadBitFileInfoFromFlash(out bitfileBuildDate, out bitfileBuildTime);

                    // The date and time strings from flash are joined with a single colon, date
                    // first, and kept in mBuildDate so later calls without flash still return
                    // them.
                    mBuildDate = (string)bitfileBuildDate + ":" + bitfileBuildTime;  
                }
                return mBuildDate ?? String.Empty;
            }
        }

        public override string Description
        {
            get
            {
                if (mFpgaBitFileFlash != null && mFpgaBitFileFlash.Flash != null)
                {
                    string bitfilePartName;
                    string TargetDeviceFamily;
                    string bitFileName;
                    string deviceCopyright;
                    string bitFileLutRatio;
                    int bitfileFlashArchVersion;

                    mFpgaBitFileFlash.ReadBitFileInfoFromFlash(out bitfilePartName, out bitFileName, out TargetDeviceFamily, out deviceCopyright, out bitFileLutRatio, out bitfileFlashArchVersion);
                    // Formats part name, device family and flash architecture number, separated by
                    // comma and space; an architecture value of 3 ends the string with ", 3".
                    mDescription = string.Format("{0}, {1}, {2}",
                        bitfilePartName,
                        TargetDeviceFamily,
                        bitfileFlashArchVersion);
                }
                return mDescription ?? String.Empty;
            }
        }
    }
}
