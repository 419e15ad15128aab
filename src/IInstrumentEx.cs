using Keysight.ModularInstruments.InternalTest;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Extended instrument interface: test manager, authorization seed and extended limits.
    /// </summary>
    public interface IInstrumentEx
    {
        /// <summary>Test manager of the instrument.</summary>
        ITestManager TestManager { get; set; }

        /// <summary>The instrument's unique seed string.</summary>
        string AuthorizationSeed { get; }

        /// <summary>Allows or forbids customer writes of calibration items.</summary>
        void SetExtendedLimitsEnabled(bool value, string authorization);
    }
}
