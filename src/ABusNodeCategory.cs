namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Category by which analog bus nodes are listed.
    /// </summary>
    public enum ABusNodeCategory
    {
    }
}
