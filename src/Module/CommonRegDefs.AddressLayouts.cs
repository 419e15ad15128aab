/*
 * Holds two fixed address layouts that a CommonRegDefs constructor takes as its commonRegAddr
 * argument. Each layout pairs a common register name with its offset, and the constructor turns
 * the pairs into an offset lookup indexed by eCommonReg value. The two tables list the same 38
 * registers and give the same offsets for all but Status, StatusTest, Event and IntMask. Entry
 * order inside a table does not matter, because each pair is stored by its enum value rather than
 * by its position.
 */
namespace Keysight.ModularInstruments.Core.Module
{
    public partial class CommonRegDefs
    {
        /// <summary>
        /// First layout. Status and StatusTest share offset 0x404, Event follows at 0x408, and
        /// IntMask sits low at 0x008, just after Command. Trig1 to Trig4 sit between 0x2C and 0x3C,
        /// while Trig5 to Trig10 run from 0x310 to 0x324 in steps of 4. The lookup array is sized
        /// by this table's length, so every enum value listed must be smaller than 38. If a
        /// register is listed twice, the later entry wins.
        /// </summary>
        public static readonly CommonRegAddr[] CommonRegAddr_V1 = new CommonRegAddr[]
        {
            new CommonRegAddr(eCommonReg.Command,             0x000),
            new CommonRegAddr(eCommonReg.IntMask,             0x008),
            new CommonRegAddr(eCommonReg.ABusSmplPer,         0x018),
            new CommonRegAddr(eCommonReg.ABusCntrl,           0x01C),
            new CommonRegAddr(eCommonReg.FlashImage,          0x3E0),  // patch space
            new CommonRegAddr(eCommonReg.FpgaModel,           0xFFF0),
            new CommonRegAddr(eCommonReg.FlashLength,         0x3F8),
            new CommonRegAddr(eCommonReg.FlashCmd, 0x3FC),
            new CommonRegAddr(eCommonReg.VersionSlot,         0x430),
            new CommonRegAddr(eCommonReg.Status,              0x404),
            new CommonRegAddr(eCommonReg.StatusTest,          0x404),
            new CommonRegAddr(eCommonReg.Event,               0x408),
            new CommonRegAddr(eCommonReg.FpgaType,            0x448),  // Mod Application FPGA type
            new CommonRegAddr(eCommonReg.Trig1Threshold,      0x20),
            new CommonRegAddr(eCommonReg.Trig2Threshold,      0x24),
            new CommonRegAddr(eCommonReg.TrigDirectionTerm,   0x28),
            new CommonRegAddr(eCommonReg.Trig1,               0x2C),
            new CommonRegAddr(eCommonReg.Trig2,               0x30),
            new CommonRegAddr(eCommonReg.Trig3,               0x38),
            new CommonRegAddr(eCommonReg.Trig4,               0x3C),
            new CommonRegAddr(eCommonReg.Trig5,               0x310),
            new CommonRegAddr(eCommonReg.Trig6,               0x314),
            new CommonRegAddr(eCommonReg.Trig7,               0x318),
            new CommonRegAddr(eCommonReg.Trig8,               0x31C),
            new CommonRegAddr(eCommonReg.Trig9,               0x320),
            new CommonRegAddr(eCommonReg.Trig10,              0x324),
            new CommonRegAddr(eCommonReg.Timer,               0x34),
            new CommonRegAddr(eCommonReg.Timer2,              0x54),
            new CommonRegAddr(eCommonReg.Timer3,              0x58),
            new CommonRegAddr(eCommonReg.Timer4,              0x5C),
            new CommonRegAddr(eCommonReg.IntEvent,            0x468),
            new CommonRegAddr(eCommonReg.IntMaskSet,          0x470),
            new CommonRegAddr(eCommonReg.IntMaskClr,          0x474),
            new CommonRegAddr(eCommonReg.IntGPIntPending,     0x47C),      
            new CommonRegAddr(eCommonReg.IntGPEventStatus,    0x480),      
            new CommonRegAddr(eCommonReg.IntGPEventMask,      0x484),      
            new CommonRegAddr(eCommonReg.IntGPEventMaskSet,   0x488),      
            new CommonRegAddr(eCommonReg.IntGPEventMaskClr,   0x48C),      
        };
        /// <summary>
        /// Second layout. Every offset matches CommonRegAddr_V1 except four: Status and StatusTest
        /// move together to 0x450, Event moves to 0x460, and IntMask moves to 0x464, just below
        /// IntEvent at 0x468. This puts the status, event and interrupt registers close together
        /// between 0x450 and 0x48C. Choosing this table over V1 changes only those four offsets in
        /// RegDefs_Common, because the access types come from the constructor, not from here.
        /// </summary>
        public static readonly CommonRegAddr[] CommonRegAddr_V2 = new CommonRegAddr[]
        {
            new CommonRegAddr(eCommonReg.Command,             0x000),
            new CommonRegAddr(eCommonReg.ABusSmplPer,         0x018),
            new CommonRegAddr(eCommonReg.ABusCntrl,           0x01C),
            new CommonRegAddr(eCommonReg.Trig1Threshold,      0x020),
            new CommonRegAddr(eCommonReg.Trig2Threshold,      0x024),
            new CommonRegAddr(eCommonReg.TrigDirectionTerm,   0x028),
            new CommonRegAddr(eCommonReg.Trig1,               0x02C),
            new CommonRegAddr(eCommonReg.Trig2,               0x030),
            new CommonRegAddr(eCommonReg.Timer,               0x034),
            new CommonRegAddr(eCommonReg.Trig3,               0x038),
            new CommonRegAddr(eCommonReg.Trig4,               0x03C),
            new CommonRegAddr(eCommonReg.Trig5,               0x310),
            new CommonRegAddr(eCommonReg.Trig6,               0x314),
            new CommonRegAddr(eCommonReg.Trig7,               0x318),
            new CommonRegAddr(eCommonReg.Trig8,               0x31C),
            new CommonRegAddr(eCommonReg.Trig9,               0x320),
            new CommonRegAddr(eCommonReg.Trig10,              0x324),
            new CommonRegAddr(eCommonReg.Timer2,              0x054),
            new CommonRegAddr(eCommonReg.Timer3,              0x058),
            new CommonRegAddr(eCommonReg.Timer4,              0x05C),
            new CommonRegAddr(eCommonReg.FlashImage,          0x3E0),  // patch space: same for v1 & v2
            new CommonRegAddr(eCommonReg.FpgaModel,           0xFFF0),
            new CommonRegAddr(eCommonReg.FlashLength,         0x3F8),
            new CommonRegAddr(eCommonReg.FlashCmd, 0x3FC),
            new CommonRegAddr(eCommonReg.VersionSlot,         0x430),
            new CommonRegAddr(eCommonReg.FpgaType,            0x448),  // Mod Application FPGA type
            new CommonRegAddr(eCommonReg.Status,              0x450),
            new CommonRegAddr(eCommonReg.StatusTest,          0x450),
            new CommonRegAddr(eCommonReg.Event,               0x460),
            new CommonRegAddr(eCommonReg.IntMask,             0x464),
            new CommonRegAddr(eCommonReg.IntEvent,            0x468),
            new CommonRegAddr(eCommonReg.IntMaskSet,          0x470),
            new CommonRegAddr(eCommonReg.IntMaskClr,          0x474),
            new CommonRegAddr(eCommonReg.IntGPIntPending,     0x47C),      
            new CommonRegAddr(eCommonReg.IntGPEventStatus,    0x480),      
            new CommonRegAddr(eCommonReg.IntGPEventMask,      0x484),      
            new CommonRegAddr(eCommonReg.IntGPEventMaskSet,   0x488),      
            new CommonRegAddr(eCommonReg.IntGPEventMaskClr,   0x48C),      
        };
    }
}
