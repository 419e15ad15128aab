// Stand-in for the InternalTest library's test record interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>
    /// One measured result of a test, judged against its limits.
    /// </summary>
    public interface ITestRecord
    {
        /// <summary>0 when passed, otherwise the error code.</summary>
        int Code { get; }

        /// <summary>Identifies the unit tested.</summary>
        string Id { get; }

        /// <summary>True when values equal to a limit pass.</summary>
        bool IsInclusiveLimits { get; set; }

        /// <summary>True when a failure is for information only.</summary>
        bool IsInformational { get; set; }

        /// <summary>Lower limit.</summary>
        double LowerLimit { get; set; }

        /// <summary>Temperature at the measurement.</summary>
        double MeasuredTemperature { get; set; }

        /// <summary>Measured value.</summary>
        object MeasuredValue { get; set; }

        /// <summary>Error message, empty when passed.</summary>
        string Message { get; }

        /// <summary>Name of the parameter measured.</summary>
        string Parameter { get; set; }

        /// <summary>Slots the record refers to.</summary>
        ISlots Slots { get; set; }

        /// <summary>Upper limit.</summary>
        double UpperLimit { get; set; }
    }
}
