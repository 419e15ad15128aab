/*
 * Holds an FPGA's name, version, minimum version, build date and description. The version is
 * either fixed at construction or assembled lazily from register bit fields, and the constructor
 * chosen picks the source: a literal string, major/minor plus one packed revision field, or
 * major/minor plus separate revision major and minor fields. Version builds and caches its string
 * on first read; Clear and a VersionFormat change empty that cache so the next read rebuilds it in
 * the current radix, which starts as hexadecimal.
 */
using System;
using System.Linq;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Fpga
{
    public partial class CoreFpga : ICoreFpga
    {
        protected string                mVersion;
        protected string                mBuildDate;
        protected string                mDescription;
        protected string                mAvailableVersions;


        protected FpgaDeviceID          mDeviceId;
		protected FpgaVersionFormat		mVersionFormat;

        /// <summary>
        /// These fields are null when the string-only constructor is used, so Version returns the
        /// given string unchanged and Clear does nothing.
        /// </summary>
        private readonly IBitField      mVersionFieldMajor;
        private readonly IBitField      mVersionFieldMinor;
        private readonly IBitField      mVersionFieldRev;
        private readonly IBitField		mVersionFieldRevMajor;
        private readonly IBitField		mVersionFieldRevMinor;

        /// <summary>
        /// To be used for fpgas that are not reflection based (ie. not versions not read from actual FPGA hardware)
        /// </summary>
        public CoreFpga(string name, string version, string minimumVersion)
        {
            Name        = name;
            mVersion    = version;

			MinimumVersion = minimumVersion;

            mAvailableVersions      = String.Empty;
            mBuildDate              = String.Empty;
            mDescription            = String.Empty;
            mDeviceId               = (FpgaDeviceID)(0);
			mVersionFormat			= FpgaVersionFormat.Hexadecimal;
       }

        public CoreFpga(string name, IBitField versionFieldMajor, IBitField versionFieldMinor, IBitField versionFieldRev, string minimumVersion)
        {
            Name        = name;
            mVersion    = String.Empty;

            mVersionFieldMajor  = versionFieldMajor;
            mVersionFieldMinor  = versionFieldMinor;
            mVersionFieldRev    = versionFieldRev;

            // The packed revision field is read once here; Version reads it again when it builds
            // the string.
            if (mVersionFieldRev != null)
            {
                mVersionFieldRev.Read();
            }
            
			MinimumVersion		= minimumVersion;

			mAvailableVersions  = String.Empty;
            mBuildDate          = String.Empty;
            mDescription        = String.Empty;
            mDeviceId           = (FpgaDeviceID)(0);
			mVersionFormat		= FpgaVersionFormat.Hexadecimal;
       }

        public CoreFpga(string name, IBitField versionFieldMajor, IBitField versionFieldMinor, IBitField versionFieldRevMajor, IBitField versionFieldRevMinor, string minimumVersion)
        {
            Name        = name;
            mVersion    = String.Empty;

            mVersionFieldMajor      = versionFieldMajor;
            mVersionFieldMinor      = versionFieldMinor;
            mVersionFieldRevMajor   = versionFieldRevMajor;
            mVersionFieldRevMinor   = versionFieldRevMinor;

            MinimumVersion = minimumVersion;

            mAvailableVersions  = String.Empty;
            mBuildDate          = String.Empty;
            mDescription        = String.Empty;
            mDeviceId           = (FpgaDeviceID)(0);
			mVersionFormat		= FpgaVersionFormat.Hexadecimal;
       }

		/// <summary>
		/// Selects the radix for each number in the version string; Hexadecimal uses the X
		/// specifier, giving uppercase digits with no prefix.
		/// </summary>
		public enum FpgaVersionFormat
		{
            Decimal = 0,

			Hexadecimal = 1,
		}

        #region Interface ICoreFpga

        public string Name { get; private set;  }

        public FpgaDeviceID DeviceID { get; set; }

		public virtual string Version
        {
			get
			{
				// Rebuilds only when nothing is cached and both major and minor fields exist, so
				// reads after the first return the stored string without touching hardware.
				if (String.IsNullOrEmpty(mVersion) && mVersionFieldMajor != null && mVersionFieldMinor != null)
				{
                    mVersionFieldMajor.Read();

                    if (mVersionFieldRevMajor != null && mVersionFieldRevMinor != null)
                    {
                        var format = VersionFormat == FpgaVersionFormat.Hexadecimal ? "{0:X}.{1:X}.{2:X}.{3:X}" : "{0}.{1}.{2}.{3}";

                        mVersionFieldRevMajor.Read();

                        mVersion = string.Format(format, mVersionFieldMajor.Value, mVersionFieldMinor.Value, mVersionFieldRevMajor.Value, mVersionFieldRevMinor.Value);
                    }
                    else if (mVersionFieldRevMajor != null)
                    {
                        // When only the revision major field exists, the string has three parts,
                        // e.g. "1.A.2" in hexadecimal.
                        var format = VersionFormat == FpgaVersionFormat.Hexadecimal ? "{0:X}.{1:X}.{2:X}" : "{0}.{1}.{2}";

                        mVersionFieldRevMajor.Read();

                        mVersion = string.Format(format, mVersionFieldMajor.Value, mVersionFieldMinor.Value, mVersionFieldRevMajor.Value);
                    }
                    else if (mVersionFieldRev != null)
                    {
                        int register = mVersionFieldRev.Read();

                        int minor = ((register >> 0) & 0x0F);
                        int major = ((register >> 4) & 0x0F);

                        var format = VersionFormat == FpgaVersionFormat.Hexadecimal ? "{0:X}.{1:X}.{2:X}.{3:X}" : "{0}.{1}.{2}.{3}";

                        mVersion = string.Format(format, mVersionFieldMajor.Value, mVersionFieldMinor.Value, major, minor);
                    }
                    else
                    {
                        // Without any revision field, only major and minor appear, e.g. "1.2".
                        var format = VersionFormat == FpgaVersionFormat.Hexadecimal ? "{0:X}.{1:X}" : "{0}.{1}";

                        mVersion = string.Format(format, mVersionFieldMajor.Value, mVersionFieldMinor.Value);
                    }
				}

				return mVersion ?? String.Empty;
			}
        }
		
		public string MinimumVersion { get; set; }
		
		public virtual string BuildDate 
		{
			get { return mBuildDate; }
            set { mBuildDate = value; }
		}
		
		public virtual string Description 
		{
			get { return mDescription; }
            set { mDescription = value; }
		}

        public virtual string AvailableVersions              
        { 
            get { return mAvailableVersions; }
        }

        /// <summary>
        /// Empties the cached string only when the version comes from bit fields, so the next
        /// Version read rebuilds it; a string given to the first constructor survives.
        /// </summary>
        public virtual void Clear()
        {
            if (mVersionFieldMajor != null && mVersionFieldMinor != null)
            {
                mVersion = string.Empty;
            }
        }

        public FpgaVersionFormat VersionFormat
        {
            get
            {
                return mVersionFormat;
            }
            
            set
            {
                // Setting the same format keeps the cached string. A new format clears it before
                // storing the value, so the next Version read formats the registers again.
                if (value != mVersionFormat)
                {
                    Clear();

                    mVersionFormat = value;
                }
            }
        }

        #endregion
    }
}
