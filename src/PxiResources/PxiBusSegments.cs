/*
 * Names three PXI bus segments, numbered 0 to 2, each with a Description text.
 */
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.PxiResources
{
    public enum PxiBusSegments
    {
        [DescriptionAttribute( "Segment 1" )]
        SEGMENT1,

        [DescriptionAttribute( "Segment 2" )]
        SEGMENT2,

        [DescriptionAttribute( "Segment 3" )]
        SEGMENT3
    };
}
