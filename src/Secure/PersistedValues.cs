/*
 * Defines a serializable record holding a version, a write counter, two settings maps and a
 * signature string, all as public fields with no logic of their own.
 */
using System;
using Keysight.ModularInstruments.Common.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using Keysight.ModularInstruments.Common;
using System.Reflection;

namespace Keysight.ModularInstruments.Core.Secure
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class PersistedValues
    {
        public string mVersion;
        public long mWriteCount;
        /// <summary>
        /// Values are typed as object, so each stored value must itself be serializable for binary
        /// serialization of this record to succeed.
        /// </summary>
        public Dictionary<string, object> mAuthorizedSettings;
        public Dictionary<string, object> mPublicSettings;
        public string mSignature;
    }
}
