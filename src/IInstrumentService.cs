using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Services an instrument offers its parts: options by key, API session, error log and
    /// temperature.
    /// </summary>
    public interface IInstrumentService
    {
        /// <summary>Sets an option value.</summary>
        void SetValue(string key, string value);

        /// <summary>Gets an option value.</summary>
        string GetValue(string key);

        /// <summary>Gets an option value, or defaultValue if it is not set.</summary>
        string GetValue(string key, string defaultValue);

        /// <summary>Gets an option value as boolean, or defaultValue if it cannot be parsed.</summary>
        bool GetBooleanValue(string key, bool defaultValue);

        /// <summary>The API session.</summary>
        IApiSession ApiSession { get; }

        /// <summary>The error log.</summary>
        IErrorLog ErrorLog { get; }

        /// <summary>Instrument temperature.</summary>
        double Temperature { get; }
    }
}
