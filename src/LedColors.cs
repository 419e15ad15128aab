namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Colours of a module's front panel LED. No member is named by this library; a module's
    /// FrontPanelLed receives the value.
    /// </summary>
    public enum LedColors
    {
    }
}
