using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.License
{
	/// <summary>
	/// Interface for the licensing framework. 
	/// </summary>
	public interface ILicenseProxy : IDisposable
	{

		/// <summary>
		/// License computer ID as a string
		/// </summary>
		string HostId { get; }

		/// <summary>
		/// Path of the license files
		/// </summary>
		string LicensePath { get;}

		/// <summary>
		/// Check if license framework is active or inactive.
		/// </summary>
		bool LicensingEnabled {get;}

		/// <summary>
		/// Restart connection to license server
		/// </summary>
		void RestartLicenseConnection();

		/// <summary>
		/// Obtain the set of licenses currently installed on this computer.
		/// </summary>
		/// <returns>A sorted list assocating the Feature Id with the Serial Number.</returns>
		SortedList<string,string> InstalledSoftwareLicenses();

		/// <summary>
		/// Obtain the set of hardware upgrade licenses currently installed on this computer
		/// that could be used to upgrade a specific module under this carrier.
		/// </summary>
		/// <param name="ModuleId">Module Identifier.</param>
		/// <returns>A sorted list assocating the Feature Id with the Serial Number.</returns>
		SortedList<string,string> InstalledHardwareUpgradeLicenses(string Model, string Feature, string ModuleId);

		/// <summary>
		/// Obtain the set of hardware replacement licenses currently installed on this computer
		/// that could be used to replace a specific module under this carrier.
		/// </summary>
		/// <param name="Model">The model number of the instrument</param>
		/// <param name="ModuleId">Module Identifier.</param>
		/// <returns>A sorted list assocating the Feature Id with the Serial Number.</returns>
		SortedList<string,string> InstalledHardwareReplacementLicenses(string Model, string ModuleId);

		/// <summary>
		/// Validate a software license.
		/// </summary>
		/// <param name="Feature">Feature Id.</param>
		/// <param name="Version">Version Id.</param>
		/// <returns><value>TRUE</value> if license validated.</returns>
		bool Validate(string Feature, string Version);

		/// <summary>
		/// Validate a software license.
		/// </summary>
		/// <param name="Feature">Feature Id.</param>
		/// <param name="Version">Version Id.</param>
		/// <param name="SerialNumber">Carrier serial number.</param>
		/// <returns><value>TRUE</value> if license validated.</returns>
		bool Validate(string Feature, string Version, string SerialNumber);

		/// <summary>
		/// Validates a hardware replacement or upgrade license.
		/// </summary>
		/// <param name="Feature">Feature Id.</param>
		/// <param name="Version">Version Id.</param>
		/// <param name="SerialNumberToProgram">Carrier serial number.</param>
		/// <param name="ReplacementId">Module Id of the module being replaced.</param>
		/// <returns><value>TRUE</value> if license validated.</returns>
		bool Validate(string Feature, string Version, string SerialNumberToProgram, string ReplacementId);

		/// <summary>
		/// Remove a license.
		/// </summary>
		/// <param name="Feature">Feature Id.</param>
		/// <param name="Version">Version Id.</param>
		/// <param name="SerialNumber">Carrier serial number.</param>
		/// <returns><value>TRUE</value> if license removed.</returns>
		bool Remove(string Feature, string Version, string SerialNumber);

		/// <summary>
		/// Remove a hardware replacement or upgrade license.
		/// </summary>
		/// <param name="Feature">Feature Id.</param>
		/// <param name="Version">Version Id.</param>
		/// <param name="SerialNumberToProgram">Carrier serial number.</param>
		/// <param name="ReplacementId">Module Id of the module being replaced.</param>
		/// <returns><value>TRUE</value> if license removed.</returns>
		bool Remove(string Feature, string Version, string SerialNumberToProgram, string ReplacementId);

		/// <summary>
		/// Reads the device ids of all the modules under a chassis.
		/// </summary>
		/// <param name="Model">Model number of the chassis.</param>
		/// <returns>
		/// Returns a sorted list of device ids of all the modules. The key is the moduleId and the value is
		/// the device id of the module.
		/// </returns>
		SortedList<string,string> ReadModuleAssignments(string Model);
	}
}
