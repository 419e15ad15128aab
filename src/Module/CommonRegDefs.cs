/*
 * Builds the register and bit-field definitions shared by modules. The constructor picks the
 * bit-field enum types, falling back to common defaults when one is null. It then turns a
 * caller-supplied address layout into an offset array indexed by eCommonReg value, and from that
 * creates RegDefs_Common, with one RegDef per common register carrying its offset and an access
 * type. The offset array is the only state the private helpers share, so it must be filled before
 * any DefineReg call. The other public arrays are fixed tables set by field initializers; they are
 * the same for every instance and do not depend on the layout passed in.
 */
using Keysight.ModularInstruments.Core.Utility;
using System;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Module
{
    public partial class CommonRegDefs
    {
        #region Private data members and methods
        /// <summary>
        /// Holds the offset of each register, indexed by its eCommonReg integer value and sized to
        /// the number of layout entries. CreateRegAddrArray writes it and BARoff reads it. A slot
        /// that no layout entry fills keeps the default value 0.
        /// </summary>
        private int[] regAddr;

        /// <summary>
        /// Copies the layout into regAddr by enum value, so the order of the table does not matter.
        /// The guard only rejects more entries than eCommonReg has names. The array length equals
        /// the entry count, so each entry's enum value must be below that count or the assignment
        /// throws IndexOutOfRangeException. A duplicate entry overwrites the earlier one and leaves
        /// at least one slot at 0. Example: with CommonRegAddr_V2, the Status slot receives 0x450
        /// and the IntMask slot receives 0x464.
        /// </summary>
        private void CreateRegAddrArray(CommonRegAddr[] commonRegAddr)
        {
            if (commonRegAddr.Length > Enum.GetNames(typeof(eCommonReg)).Length)
            {
                throw new InternalApplicationException("too many register addresses passed in for eCommonReg.");
            }
            regAddr = new int[commonRegAddr.Length];
            foreach (CommonRegAddr RegAddr in commonRegAddr)
            {
                regAddr[(int)RegAddr.eRegEnum] = RegAddr.addr;
            }
        }

        /// <summary>
        /// Returns the stored offset for reg. It throws if the enum value is outside regAddr, and
        /// returns 0 for a register the layout left out whose value still fits the array.
        /// </summary>
        private int BARoff(eCommonReg reg)
        {
            return regAddr[(int)reg];
        }

        /// <summary>
        /// Builds a RegDef from the register's enum value, the offset resolved through BARoff, the
        /// bit-field enum type and the access type. It works only after CreateRegAddrArray has
        /// filled regAddr.
        /// </summary>
        private RegDef DefineReg(eCommonReg reg, Type BFenum, RegType regType)
        {
            return new RegDef((int)reg, BARoff(reg), BFenum, regType);
        }
        /// <summary>
        /// Defaults the access type to RW32; the constructor uses this form for Trig3 to Trig10 and
        /// for all four timers.
        /// </summary>
        private RegDef DefineReg(eCommonReg reg, Type BFenum)
        {
            return DefineReg(reg, BFenum, RegType.RW32);
        }
        #endregion

        #region Common Registers
        /// <summary>
        /// Assigned once, in the constructor. Array position follows the constructor's list, not
        /// enum or offset order, so the position does not match the eCommonReg value passed to each
        /// RegDef. Status (RO16) and StatusTest (RW16) resolve to the same offset in both layouts,
        /// giving one address two access types. Event is the only RO64 register, and the four mask
        /// set/clear registers are WO16SetClr.
        /// </summary>
        public readonly RegDef[] RegDefs_Common;
        #endregion

        #region Common Bitfields
        public readonly BitFieldDefBase[] BFdefs_Error = { new BitFieldDefBase(5, 5),
                                                           new BitFieldDefBase(4, 4),
                                                           new BitFieldDefBase(3, 3),
                                                           new BitFieldDefBase(2, 2),
                                                           new BitFieldDefBase(1, 1),
                                                           new BitFieldDefBase(0, 0) };

        /// <summary>
        /// The first arguments cover 0 to 14 once each but appear out of order: 0 and 1 come near
        /// the end and 14 comes last. The second arguments run 0 to 2, 12 to 16, 26 to 31, then 20.
        /// An entry's position therefore differs from its first argument.
        /// </summary>
        public readonly BitFieldDefBase[] BFdefs_Event = { new BitFieldDefBase(3, 0),
                                                           new BitFieldDefBase(2, 1),
                                                           new BitFieldDefBase(4, 2),
                                                           new BitFieldDefBase(5, 12),
                                                           new BitFieldDefBase(6, 13),
                                                           new BitFieldDefBase(7, 14),
                                                           new BitFieldDefBase(8, 15),
                                                           new BitFieldDefBase(9, 16),
                                                           new BitFieldDefBase(10, 26),
                                                           new BitFieldDefBase(11, 27),
                                                           new BitFieldDefBase(12, 28),
                                                           new BitFieldDefBase(13, 29),
                                                           new BitFieldDefBase(0, 30),
                                                           new BitFieldDefBase(1, 31),
                                                           new BitFieldDefBase(14, 20) };

        /// <summary>
        /// The first arguments 0 to 5 are listed out of order, and the second arguments are 8, 7,
        /// 6, 2, 0 and 14.
        /// </summary>
        public readonly BitFieldDefBase[] BFdefs_Status = { new BitFieldDefBase(0, 8),
                                                            new BitFieldDefBase(1, 7),
                                                            new BitFieldDefBase(3, 6),
                                                            new BitFieldDefBase(2, 2),
                                                            new BitFieldDefBase(4, 0),
                                                            new BitFieldDefBase(5, 14) };

        /// <summary>
        /// The entry whose first argument is 4 has a third argument and spans 0 to 2. The entries
        /// whose first arguments are 1, 2 and 3 give 0, 1 and 2 singly, and entry 6 is at 31.
        /// </summary>
        public readonly BitFieldDefBase[] BFdefs_Command = { new BitFieldDefBase(1, 0),
                                                             new BitFieldDefBase(2, 1),
                                                             new BitFieldDefBase(3, 2),
                                                             new BitFieldDefBase(4, 0, 2),
                                                             new BitFieldDefBase(0, 3),
                                                             new BitFieldDefBase(5, 4),
                                                             new BitFieldDefBase(6, 31) };

        /// <summary>
        /// The last two numbers of the five entries give the spans 28 to 31, 24 to 27, 16 to 23, 8
        /// to 15 and 0 to 4. The spans descend and do not overlap.
        /// </summary>
        public readonly BitFieldDefBase[] BFdefs_VersionSlot = { new BitFieldDefBase(0, 28, 31),
                                                                 new BitFieldDefBase(1, 24, 27),
                                                                 new BitFieldDefBase(2, 16, 23),
                                                                 new BitFieldDefBase(3, 8, 15),
                                                                 new BitFieldDefBase(4, 0, 4) };

        /// <summary>
        /// Built from BitFieldDef, which takes one more leading argument than BitFieldDefBase. That
        /// first argument groups the entries as 1 to 5, then 23, then 20. The second argument
        /// counts up from 0 within each group, and one or two more numbers follow, as in the other
        /// tables.
        /// </summary>
        public readonly BitFieldDef[] BFdefs_ComCarr = { new BitFieldDef(1, 0, 16, 31),
                                                         new BitFieldDef(1, 1, 0, 15),
                                                         new BitFieldDef(2, 0, 31),
                                                         new BitFieldDef(2, 1, 25),
                                                         new BitFieldDef(2, 2, 22, 24),
                                                         new BitFieldDef(2, 3, 16, 21),
                                                         new BitFieldDef(2, 4, 16, 25),
                                                         new BitFieldDef(2, 5, 0, 10),
                                                         new BitFieldDef(3, 0, 14),
                                                         new BitFieldDef(3, 1, 12, 13),
                                                         new BitFieldDef(3, 2, 0, 11),
                                                         new BitFieldDef(4, 0, 14),
                                                         new BitFieldDef(4, 1, 12, 13),
                                                         new BitFieldDef(4, 2, 0, 11),
                                                         new BitFieldDef(5, 0, 30),
                                                         new BitFieldDef(5, 1, 29),
                                                         new BitFieldDef(5, 2, 28),
                                                         new BitFieldDef(5, 3, 27),
                                                         new BitFieldDef(5, 4, 26),
                                                         new BitFieldDef(5, 5, 25),
                                                         new BitFieldDef(5, 6, 24),
                                                         new BitFieldDef(5, 7, 16),
                                                         new BitFieldDef(5, 8, 8),
                                                         new BitFieldDef(5, 9, 0),
                                                         new BitFieldDef(5, 10, 9),
                                                         new BitFieldDef(5, 11, 1),
                                                         new BitFieldDef(23, 0, 28, 30),
                                                         new BitFieldDef(23, 1, 0, 23),
                                                         new BitFieldDef(23, 2, 24),
                                                         new BitFieldDef(23, 3, 25),
                                                         new BitFieldDef(23, 4, 25, 26),
                                                         new BitFieldDef(20, 0, 31),
                                                         new BitFieldDef(20, 1, 30),
                                                         new BitFieldDef(20, 2, 0) };
        #endregion

        #region CommonReg JTAG
        /// <summary>
        /// These four registers use literal offsets 1516, 1520, 1524 and 1528, each 4 apart,
        /// instead of going through regAddr. They are therefore identical whichever layout the
        /// constructor receives. Only the first names a bit-field enum type, and none passes a
        /// RegType.
        /// </summary>
        public readonly RegDef[] RegDefs_JTAG = { new RegDef(0, 1516, typeof(CommonJtagTCKBF)),
                                                  new RegDef(1, 1520, null),
                                                  new RegDef(2, 1524, null),
                                                  new RegDef(3, 1528, null) };

        public readonly BitFieldDef[] BFdefs_JTag = { new BitFieldDef(0, 1, 31),
                                                      new BitFieldDef(0, 0, 0, 9) };
        #endregion

        #region CommonReg SLUG
        public readonly BitFieldDefBase[] SlugDefs_SlugFlashCmd = { new BitFieldDefBase(0, 28, 30),
                                                                    new BitFieldDefBase(1, 2, 22),
                                                                    new BitFieldDefBase(2, 0, 22) };
        /// <summary>
        /// The last two numbers give the spans 28 to 31, 16 alone, 12 to 15, 8 to 11 and 0 to 7.
        /// </summary>
        public readonly BitFieldDefBase[] BFDefs_SlugFpgaVersion = { new BitFieldDefBase(0, 28, 31),
                                                                     new BitFieldDefBase(1, 16, 16),
                                                                     new BitFieldDefBase(2, 12, 15),
                                                                     new BitFieldDefBase(3, 8, 11),
                                                                     new BitFieldDefBase(4, 0, 7) };

        #endregion

        #region DAC
        /// <summary>
        /// A single entry spanning 0 to 11, which is twelve positions.
        /// </summary>
        public readonly BitFieldDefBase[] BFDefs_12BitDac = { new BitFieldDefBase(0, 0, 11) };
        #endregion

        #region AnaTrigBF
        public readonly BitFieldDefBase[] BFDefsAnalogTrigger = { new BitFieldDefBase(5, 0, 3),
                                                      new BitFieldDefBase(8, 17),
                                                      new BitFieldDefBase(4, 18),
                                                      new BitFieldDefBase(3, 19),
                                                      new BitFieldDefBase(2, 20),
                                                      new BitFieldDefBase(1, 21, 25),
                                                      new BitFieldDefBase(0, 26, 31) };

        #endregion
        #region BackplaneTrigBF
        /// <summary>
        /// Repeats all seven BFDefsAnalogTrigger entries with the same numbers. It adds entry 7
        /// spanning 8 to 10 and entry 6 at 11.
        /// </summary>
        public readonly BitFieldDefBase[] BFDefsBackplaneTrigger = { new BitFieldDefBase(5, 0, 3),
                                                      new BitFieldDefBase(7, 8, 10),
                                                      new BitFieldDefBase(6, 11),
                                                      new BitFieldDefBase(8, 17),
                                                      new BitFieldDefBase(4, 18),
                                                      new BitFieldDefBase(3, 19),
                                                      new BitFieldDefBase(2, 20),
                                                      new BitFieldDefBase(1, 21, 25),
                                                      new BitFieldDefBase(0, 26, 31) };
        #endregion

        #region For 64-bit status/event
        /// <summary>
        /// A single entry spanning 0 to 63, the 64-bit width named in the region; Event is the one
        /// register defined here as RO64.
        /// </summary>
        public readonly BitFieldDefBase[] BFDefs_All64 = { new BitFieldDefBase(0, 0, 63) };
        #endregion
        #region Constructor
        /// <summary>
        /// Each null enum type falls back to a common default. TrigPxiBFenum falls back to
        /// CommonTrigBF, the same default as TrigBFenum, so Trig1 to Trig10 share one type unless a
        /// caller passes a separate one. The bit-field table initializers have already run when
        /// this body starts.
        /// </summary>
        public CommonRegDefs(Type EventBFenum, Type StatusBFenum, Type CmdBFenum, Type TrigBFenum, Type TrigPxiBFenum, CommonRegAddr[] commonRegAddr)
        {
            Type tyCommonEvent = (EventBFenum == null) ? typeof(CommonEventBF) : EventBFenum;
            Type tyCommonStatus = (StatusBFenum == null) ? typeof(CommonStatusBF) : StatusBFenum;
            Type tyCommonCommand = (CmdBFenum == null) ? typeof(CommonCommandBF) : CmdBFenum;
            Type tyCommonTrig = (TrigBFenum == null) ? typeof(CommonTrigBF) : TrigBFenum;
            Type tyCommonPxiTrig = (TrigPxiBFenum == null) ? typeof(CommonTrigBF) : TrigPxiBFenum;
            // A null layout is rejected here, before regAddr exists, because every DefineReg call
            // below reads from it.
            if (commonRegAddr == null)
            {
                throw new Exception("reg Address array must be specified.");
            }
            else
            {
                // This must run before RegDefs_Common is built, since each DefineReg there
                // resolves its offset through BARoff.
                CreateRegAddrArray(commonRegAddr);
            }
            // declare the common registers
            RegDefs_Common = new RegDef[]
            {
                DefineReg(eCommonReg.Command,       tyCommonCommand,      RegType.WO16),
                DefineReg(eCommonReg.ABusSmplPer,   typeof(CommonABusSmplPerBF), RegType.RW32),
                DefineReg(eCommonReg.ABusCntrl,     typeof(CommonABusCntrlBF), RegType.RO32),        
                DefineReg(eCommonReg.Trig1Threshold, typeof(CommonTrigThreshldBF), RegType.RW32),    //Trig1, Trig2 Threshold.
                DefineReg(eCommonReg.Trig2Threshold, typeof(CommonTrigThreshldBF), RegType.RW32),
                DefineReg(eCommonReg.TrigDirectionTerm, typeof(CommonTrigDirectionTermBF), RegType.RO32),
                DefineReg(eCommonReg.Trig1,          tyCommonTrig, RegType.RW32),
				DefineReg(eCommonReg.Trig2,          tyCommonTrig, RegType.RW32),
				DefineReg(eCommonReg.Trig3,          tyCommonPxiTrig),        
				DefineReg(eCommonReg.Trig4,          tyCommonPxiTrig),        
				DefineReg(eCommonReg.Trig5,          tyCommonPxiTrig),        
				DefineReg(eCommonReg.Trig6,          tyCommonPxiTrig),        
				DefineReg(eCommonReg.Trig7,          tyCommonPxiTrig),        
				DefineReg(eCommonReg.Trig8,          tyCommonPxiTrig),        
				DefineReg(eCommonReg.Trig9,          tyCommonPxiTrig),        
				DefineReg(eCommonReg.Trig10,         tyCommonPxiTrig),        
                DefineReg(eCommonReg.Timer,           null),                // Timer 1.
                DefineReg(eCommonReg.Timer2,         null),
                DefineReg(eCommonReg.Timer3,          null),
                DefineReg(eCommonReg.Timer4,         null),
                DefineReg(eCommonReg.FlashImage,     typeof(CommonFlashImageBF), RegType.RW32),
                DefineReg(eCommonReg.FpgaModel,       null, RegType.RO16),  
                DefineReg(eCommonReg.FlashLength,     null, RegType.WO32),
                DefineReg(eCommonReg.FlashCmd,       typeof(CommonFlashCmdBF), RegType.WO32),
                DefineReg(eCommonReg.VersionSlot,    typeof(CommonVersionSlotBF), RegType.RO16Split),
                DefineReg(eCommonReg.FpgaType,        null, RegType.RO16),
                DefineReg(eCommonReg.Status,         tyCommonStatus, RegType.RO16),
                DefineReg(eCommonReg.StatusTest,     tyCommonStatus, RegType.RW16),
                DefineReg(eCommonReg.Event,          tyCommonEvent, RegType.RO64),
                DefineReg(eCommonReg.IntMask,        tyCommonEvent, RegType.RO16), // enable interrupt on Event status
                DefineReg(eCommonReg.IntEvent,       tyCommonEvent, RegType.RO16),
                DefineReg(eCommonReg.IntGPIntPending,    null, RegType.RO16),  // general purpose interrupt pending
                DefineReg(eCommonReg.IntGPEventStatus,   null, RegType.RO16),
                DefineReg(eCommonReg.IntGPEventMask,     null, RegType.RO16),  // enable interrupt of general purpose interrupt
                DefineReg(eCommonReg.IntGPEventMaskSet,  null, RegType.WO16SetClr),
                DefineReg(eCommonReg.IntGPEventMaskClr,  null, RegType.WO16SetClr),
                DefineReg(eCommonReg.IntMaskSet,         tyCommonEvent, RegType.WO16SetClr),
                DefineReg(eCommonReg.IntMaskClr,         tyCommonEvent, RegType.WO16SetClr),
            };
        }
        #endregion
    }
}
