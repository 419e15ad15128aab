using System;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Utility;


namespace Keysight.ModularInstruments.Core.InternalTest
{
	/// <summary>
	/// Contains the constants that are being used by self-test routine and the tests, such as initialization
	/// settings, expected values, and error/warning messages.
	/// </summary>
	public static class TestConstants
	{
	#region constants
		/// <summary>
		/// This message should be returned by self-test routine if all tests were ran and passed.
		/// </summary>
		public const string SELF_TEST_PASSED = "Selftest passed";//APG2-1052
		/// <summary>
		/// This number should be returned by self-test routine if all tests were ran and passed.
		/// </summary>
		public const int TEST_PASSED_CODE = 0;
		/// <summary>
		/// Sampling period for fetch buffer in each test in ns. If any test is using different value for sample rate, then it uses this one. 
		/// </summary>
		public const int SAMPLE_PERIOD = 800;
		/// <summary>
		/// Sampling period for fetch buffer in each test in ns. If any test is using different value for sample rate, then it uses this one. 
		/// </summary>
		public const int SAMPLE_PERIOD_2000 = 2000;
		/// <summary>
		/// Value for averaging used by all tests.
		/// </summary>
		public const int AVERAGE = 1;
		/// <summary>
		/// Number of points measured by any self tests -- each point of the trace is this many samples averaged together
		/// </summary>
		public const int NUM_POINTS_MEASURED = 5;
		/// <summary>
		/// Number points ignored by any self tests.
		/// </summary>
		public const int NUM_POINTS_IGNORED = 1;
		/// <summary>
		/// Index of the measured point in the trace.
		/// </summary>
		public const int MEASURED_POINT_INDEX = 4;
		/// <summary>
		/// This if the minimum version of the IO Library Suite we support for self-testing
		/// </summary>
		public const string KEYSIGHT_IOLS_MINIMUM_VERSION = "16.3.17914.4";
		/// <summary>
		/// Flag value for indicating that a module does not have power control.
		/// </summary>
		public const double INVALID_POWER = -200;
		#endregion
	}

	/// <summary>
	/// Specifies what tests to run at module startup
	/// </summary>
	public enum TestSets
	{
		/// <summary>
		/// Set of tests that constitute self test.
		/// </summary>
		[Description("Set of tests that constitute self test.")]
		SelfTest,
		/// <summary>
		/// Set of tests that require connecting Trig1 to Trig2 using a cable.
		/// </summary>
		[Description("Set of tests that require connecting Trig1 to Trig2 using a cable.")]
		HwTriggerTest,
		/// <summary>
		/// Set of tests that require connecting Sync to Trig1 using a cable.
		/// </summary>
		[Description("Set of tests that require connecting Sync to Trig1 using a cable.")]
		HwSyncTest,
		/// <summary>
		/// Set of tests that verify instrument cable connections.
		/// </summary>
		[Description("Set of tests that verify instrument cable connections.")]
		BasicHookupTest,
		/// <summary>
		/// Set of tests that verify versions such as Keysight IO and FPGA.
		/// </summary>
		[Description("Set of tests that verify versions such as Keysight IO and FPGA.")]
		BasicConfigTest,
		/// <summary>
		/// Set of tests run at power on.
		/// </summary>
		[Description("Set of tests run at power on.")]
		PowerOnTest
	};
}
