/*
 * Tells whether a PXI resource user is Producer (0) or Consumer (1).
 */
namespace Keysight.ModularInstruments.Core.PxiResources
{
    public enum PxiResourceRole
    {
        Producer,
        Consumer
    };
}
