/*
 * Ranks property access as Normal, Higher or Highest, numbered 0 to 2.
 */
namespace Keysight.ModularInstruments.Core.Settings
{
    public enum PropertyAccessPriority
    {
        Normal,
        Higher,
        Highest
    }
}
