// Stand-in for the InternalTest library's test results interface (outside assembly, not available here).
namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>
    /// Collection of test records with the code, message and log they make.
    /// </summary>
    public interface ITestResults
    {
        /// <summary>Adds a record and returns its index.</summary>
        int Add(ITestRecord record);

        /// <summary>First failing code, or 0 when all passed.</summary>
        int GetTestCode();

        /// <summary>Log of all records.</summary>
        string GetTestLog();

        /// <summary>Summary message of the records.</summary>
        string GetTestMessage();

        /// <summary>Adds the records of another collection.</summary>
        void Merge(ITestResults results);

        /// <summary>Saves the log for the given model and serial number.</summary>
        void SaveTestLog(string Model, string SerialNumber);
    }
}
