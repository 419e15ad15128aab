/*
 * Names the registers common to modules as enum members numbered from 0 in declaration order,
 * Command through LedControl, so inserting or reordering a member shifts the value of every member
 * after it.
 */
using System.Reflection;

namespace Keysight.ModularInstruments.Core.Module
{
    [Obfuscation(Exclude = true)]
    public enum eCommonReg
    {
        Command,
        ABusSmplPer,
        ABusCntrl,
        Trig1Threshold,
        Trig2Threshold,
        TrigDirectionTerm,
        Trig1,
        Trig2,
        Trig3,
        Trig4,
        Trig5,
        Trig6,
        Trig7,
        Trig8,
        Trig9,
        Trig10,
        Timer,
        Timer2,
        Timer3,
        Timer4,
        FlashImage,
        FpgaModel,
        FlashLength,
        FlashCmd,
        VersionSlot,
        Status,
        StatusTest,
        Event,
        IntMask,
        IntEvent,
        IntGPIntPending,
        IntGPEventStatus,
        IntGPEventMask,
        IntGPEventMaskSet,
        IntGPEventMaskClr,
        IntMaskSet,
        IntMaskClr,
        /// <summary>
        /// Type, declared at the end, is set equal to this member, so both names give the same
        /// value.
        /// </summary>
        FpgaType,
        PwrCntrl,
        PwrCntrlBreck,
        FpgaReconfig,
        PLDADma1PCIAddrLow,
        PLDADma1PCIAddrHigh,
        PLDADma1LocalAddr,
        PLDADma1XfrSize,
        PLDADma1Cntrl4,
        PLDADma1Status,
        PLDADma1Count,
        LedControl,
        /// <summary>FPGA type register; the same register as FpgaType.</summary>
        Type = FpgaType
    }
}
