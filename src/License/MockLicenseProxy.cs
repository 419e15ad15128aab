/*
 * Stands in for the license proxy without any license connection. Licensing reports as enabled and
 * the host id is a fixed string. Each Validate and Remove overload returns false, and each license
 * query returns a new empty sorted list. Dispose and RestartLicenseConnection do nothing, and no
 * state is kept, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.License
{
    /// <summary>
    /// This is a mock ILicenseProxy implementation. 
    /// </summary>
    public class MockLicenseProxy : ILicenseProxy, IDisposable
    {

        /// <summary>
        /// Holds no resources, so disposing does nothing and may be repeated.
        /// </summary>
        public void Dispose()
        {
        }

        public void RestartLicenseConnection()
        {
        }

        public string LicensePath
        {
            get
            {
                return "";
            }
        }

        public bool LicensingEnabled
        {
            get
            {
                // Because this reports licensing as enabled while every Validate call returns
                // false, callers will see licensing as active but no feature as licensed.
                return true;
            }
        }

        public string HostId
        {
            get
            {
                // The same constant is returned on every machine, so it cannot identify a host.
                return "PCSERNO,AB12345678";
            }
        }

        public bool Validate(string Feature, string Version)
        {
            return false;
        }

        public bool Validate(string Feature, string Version, string SerialNumber)
        {
            return false;
        }

        public bool Validate(string Feature, string Version, string SerialNumberToProgram, string ReplacementId)
        {
            return false;
        }

        public bool Remove(string Feature, string Version, string SerialNumber)
        {
            return false;
        }

        public bool Remove(string Feature, string Version, string SerialNumberToProgram, string ReplacementId)
        {
            return false;
        }

        /// <summary>
        /// Each call builds a new list, so a caller that changes a returned list does not change
        /// later results.
        /// </summary>
        public SortedList<string, string> InstalledSoftwareLicenses()
        {
            return new SortedList<string, string>();
        }

        public SortedList<string, string> InstalledHardwareUpgradeLicenses(string Model, string Feature, string ModuleId)
        {
            return new SortedList<string, string>();
        }

        public SortedList<string, string> InstalledHardwareReplacementLicenses(string Model, string ModuleId)
        {
            return new SortedList<string, string>();
        }

        public SortedList<string, string> ReadModuleAssignments(string Model)
        {
            return new SortedList<string, string>();
        }

    }
}
