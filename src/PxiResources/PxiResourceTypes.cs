/*
 * Names two PXI resource kinds, TTL trigger and TTL DSTAR, numbered 0 and 1.
 */
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.PxiResources
{
    public enum PxiResourceTypes
    {
        [DescriptionAttribute( "TTL TRIGGER" )]
        TTL_TRIGGER,

        [DescriptionAttribute( "TTL DSTAR" )]
        TTL_DSTAR
    };
}
