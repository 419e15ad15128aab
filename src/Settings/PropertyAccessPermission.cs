/*
 * Flag set of property access rights; All sets the low eight bits.
 */
namespace Keysight.ModularInstruments.Core.Settings
{
    [System.Flags]
    public enum PropertyAccessPermission : uint
    {
        None = 0x00,
        ChangeableInScenario = 0x001,

        All = 0xff,
    }
}
