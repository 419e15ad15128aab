/*
 * Names the PXI resources that can be assigned, with NONE as 0 and AUTO_ASSIGNED as 1 set
 * explicitly, each with a Description text.
 */
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.PxiResources
{
    public enum PxiResources
    {
        [DescriptionAttribute( "NONE" )]
        NONE = 0x00,

        [DescriptionAttribute( "AUTO ASSIGNED" )]
        AUTO_ASSIGNED = 0x01,

        /// <summary>
        /// Numbering continues from AUTO_ASSIGNED, so TTL_TRIGGER0 is 2 and TTL_TRIGGER7 is 9; the
        /// trigger line number is the value minus 2.
        /// </summary>
        [DescriptionAttribute( "TTL TRIGGER 0" )]
        TTL_TRIGGER0,

        [DescriptionAttribute( "TTL TRIGGER 1" )]
        TTL_TRIGGER1,

        [DescriptionAttribute( "TTL TRIGGER 2" )]
        TTL_TRIGGER2,

        [DescriptionAttribute( "TTL TRIGGER 3" )]
        TTL_TRIGGER3,

        [DescriptionAttribute( "TTL TRIGGER 4" )]
        TTL_TRIGGER4,

        [DescriptionAttribute( "TTL TRIGGER 5" )]
        TTL_TRIGGER5,

        [DescriptionAttribute( "TTL TRIGGER 6" )]
        TTL_TRIGGER6,

        [DescriptionAttribute( "TTL TRIGGER 7" )]
        TTL_TRIGGER7
    };
}
