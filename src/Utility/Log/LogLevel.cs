using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Utility.Log
{
    /// <summary>
    /// Logging levels, from most verbose (All) to none (Off). A logger keeps an event when the event's
    /// level is at or above the logger's level. The descriptions are the names a "Level=" setting of
    /// the logger configuration uses. The instrument factory sets 30 (Fine, which takes the register
    /// history) when history logging is on and 1000 (Off) when it is off.
    /// </summary>
    public enum LogLevel
    {
        [Description("All")]
        All = 0,
        [Description("Finest")]
        Finest = 20,
        [Description("Fine")]
        Fine = 30,
        [Description("Debug")]
        Debug = 40,
        [Description("Info")]
        Info = 50,
        [Description("Warning")]
        Warning = 60,
        [Description("Error")]
        Error = 70,
        [Description("Severe")]
        Severe = 80,
        [Description("Fatal")]
        Fatal = 90,
        [Description("Off")]
        Off = 1000,
    }
}
