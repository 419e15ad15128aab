using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Small helpers shared across the library: option parsing, version comparison, digests, paths
    /// and assembly resolution.
    /// </summary>
    public static class Support
    {
        /// <summary>
        /// The digest algorithms ComputeSignature offers.
        /// </summary>
        public enum ComputeDigestAlgorithms
        {
            MD5,
            SHA256
        }

        private static string mCommonApplicationDataFolder;

        /// <summary>
        /// Parses an option value as a boolean: "true"/"false" in any case, or an integer (non-zero is
        /// true). Null, empty or anything else gives defaultValue.
        /// </summary>
        public static bool ParseBoolean(this string value, bool defaultValue = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            string text = value.Trim();
            bool result;
            if (bool.TryParse(text, out result))
            {
                return result;
            }
            long number;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return number != 0;
            }
            return defaultValue;
        }

        /// <summary>
        /// Compares two dotted version strings field by field as decimal numbers, a missing field
        /// counting as 0 ("1.2" equals "1.2.0"). Returns a positive number when version is newer than
        /// otherVersion, negative when older, 0 when equal. A field that is not a number is compared
        /// as text. The first argument is not used.
        /// </summary>
        public static int CompareVersion(string prefix, string version, string otherVersion)
        {
            return CompareFields(version, otherVersion, NumberStyles.Integer);
        }

        /// <summary>
        /// Compares two FPGA version strings such as "1.A.3.F" field by field; the fields are read as
        /// hexadecimal, as the FPGA version registers are shown. Returns a positive number when version
        /// is newer than otherVersion, negative when older, 0 when equal.
        /// </summary>
        public static int CompareFpgaVersion(string version, string otherVersion)
        {
            return CompareFields(version, otherVersion, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Returns the lower-case hexadecimal digest of contentBytes.
        /// </summary>
        public static string ComputeSignature(ComputeDigestAlgorithms algorithm, byte[] contentBytes)
        {
            byte[] hash = algorithm == ComputeDigestAlgorithms.MD5 ? MD5.HashData(contentBytes) : SHA256.HashData(contentBytes);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// Looks for a relative path ('\' separated) in the folder of this assembly and in each folder
        /// above it. Returns the first full path of a file that exists, or the path unchanged when
        /// there is none.
        /// </summary>
        public static string SearchForPath(string path)
        {
            string relative = path.Replace('\\', Path.DirectorySeparatorChar);
            for (string folder = Path.GetDirectoryName(typeof(Support).Assembly.Location); !string.IsNullOrEmpty(folder); folder = Path.GetDirectoryName(folder))
            {
                string candidate = Path.Combine(folder, relative);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            return path;
        }

        /// <summary>
        /// Makes sure the folder &lt;data folder&gt;/model exists and returns the path of fileName in it.
        /// The data folder is CommonApplicationDataFolder when common is true, otherwise the same
        /// sub-folder of the user's local application data folder.
        /// </summary>
        public static string CreateDirectory(bool common, string model, string fileName)
        {
            string root = common
                ? CommonApplicationDataFolder
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ModularInstruments");
            string folder = Path.Combine(root, model);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// The machine-wide folder for the library's data files (audit files, logs): by default
        /// ModularInstruments under the common application data folder. It can be set.
        /// </summary>
        public static string CommonApplicationDataFolder
        {
            get
            {
                return mCommonApplicationDataFolder
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ModularInstruments");
            }
            set { mCommonApplicationDataFolder = value; }
        }

        /// <summary>
        /// An AssemblyResolve handler: returns the assembly already loaded in the application domain
        /// whose simple name matches the one requested (the version is not compared), or null. Used
        /// while deserializing data whose types name assemblies the runtime cannot bind by itself.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        private static int CompareFields(string version, string otherVersion, NumberStyles style)
        {
            string[] a = (version ?? string.Empty).Trim().Split('.');
            string[] b = (otherVersion ?? string.Empty).Trim().Split('.');
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                string fieldA = i < a.Length && a[i].Trim().Length > 0 ? a[i].Trim() : "0";
                string fieldB = i < b.Length && b[i].Trim().Length > 0 ? b[i].Trim() : "0";
                long numberA, numberB;
                int result;
                if (long.TryParse(fieldA, style, CultureInfo.InvariantCulture, out numberA)
                    && long.TryParse(fieldB, style, CultureInfo.InvariantCulture, out numberB))
                {
                    result = numberA.CompareTo(numberB);
                }
                else
                {
                    result = string.Compare(fieldA, fieldB, StringComparison.OrdinalIgnoreCase);
                }
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }
    }
}
