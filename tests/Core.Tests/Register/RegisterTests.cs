/*
 * Builds a read-write control register and a read-only status register, with their bit fields,
 * through the register factory over a PCIe driver on a mock session's BAR0. The tests then check
 * field packing, dirty tracking and Apply, group and offset lookups, the log line of a write,
 * 64-bit and set/clear register types, array reads into an offset, and bit-field verification.
 */
using System;
using System.IO;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility.Log;
using Xunit;

namespace Core.Tests.Register
{
    public class RegisterTests
    {
        /// <summary>
        /// Enum order matches the register and field indices in the tables below, and the enum
        /// names become the register and field names.
        /// </summary>
        private enum Regs { Ctrl, Status }
        private enum CtrlBF { Enable, Mode }
        private enum StatusBF { Ready, Count }

        private const short Bar0 = (short)AddressSpace.Bar0;

        /// <summary>
        /// Each entry gives a register index, a BAR0 offset, the enum of its fields and an access
        /// type.
        /// </summary>
        private static readonly RegDef[] mRegDefs =
        {
            new RegDef(0, 0x10, typeof(CtrlBF), RegType.RW32),
            new RegDef(1, 0x14, typeof(StatusBF), RegType.RO32),
        };

        /// <summary>
        /// Each entry gives a register index, a field index and a start bit, plus an end bit for
        /// wider fields: Enable is bit 0, Mode bits 4–7, Ready bit 31 and Count bits 8–15.
        /// </summary>
        private static readonly BitFieldDef[] mFieldDefs =
        {
            new BitFieldDef(0, 0, 0),
            new BitFieldDef(0, 1, 4, 7),
            new BitFieldDef(1, 0, 31),
            new BitFieldDef(1, 1, 8, 15),
        };

        /// <summary>
        /// Registers must exist before fields are attached by index. The "Mod" prefix yields names
        /// such as "Mod_Ctrl" and "Mod_Status:Count".
        /// </summary>
        private static IRegister[] CreateRegisters(MockSession session)
        {
            IRegDriver driver = new PCIeRegDriver(new ISession[] { session }, AddressSpace.Bar0);
            RegFactory factory = new RegFactory(null, Reg32.ConstructReg);
            IRegister[] regs = factory.CreateRegArray(mRegDefs, typeof(Regs), driver, "Mod");
            factory.CreateBitFields(mFieldDefs, regs, "Mod");
            return regs;
        }

        [Fact]
        public void FactoryRegisters_WriteApplyReadAndGroupLookup()
        {
            MockSession session = new MockSession();
            IRegister[] regs = CreateRegisters(session);
            RegManager manager = new RegManager();
            manager.AddGroup("Test", regs);
            // The forced apply and the cleared dirty bit give a clean start, so the assertion
            // below sees only the dirtying done by the field writes.
            regs[0].Apply(true);
            manager.GetGroupDirtyBit("Test").IsDirty = false;  // the holder clears it

            IBitField enable = regs[0].GetField((uint)CtrlBF.Enable);
            IBitField mode = regs[0].GetField((uint)CtrlBF.Mode);
            enable.Value = 1;
            mode.Value = 0x1A;  // wider than the field: only 0xA fits
            Assert.True(manager.GetGroupDirtyBit("Test").IsDirty);
            regs[0].Apply(false);
            // 0xA1 = (0xA << 4) | 1, from Mode at bits 4–7 and Enable at bit 0.
            Assert.Equal(0xA1, session.In32(Bar0, 0x10));

            // Clean register: not written again unless forced.
            session.Out32(Bar0, 0x10, 0);
            // This apply is skipped because the register is clean, so the direct write of 0 stays
            // in place.
            regs[0].Apply(false);
            Assert.Equal(0, session.In32(Bar0, 0x10));
            regs[0].Apply(true);
            Assert.Equal(0xA1, session.In32(Bar0, 0x10));

            // In 0x80002A00, bit 31 is set and bits 8–15 hold 0x2A.
            session.Out32(Bar0, 0x14, unchecked((int)0x80002A00));
            Assert.Equal(0x2A, regs[1].GetField((uint)StatusBF.Count).Read());
            Assert.Equal(1, regs[1].GetField((uint)StatusBF.Ready).Value);
            Assert.Equal("Mod_Status:Count", regs[1].GetField((uint)StatusBF.Count).Name);

            Assert.Same(regs, manager.GetGroup("Test"));
            Assert.Same(regs[1], manager.FindRegister("Test", "Status"));
            // Lookup by BAR0 offset alone finds the status register at 0x14.
            Assert.Same(regs[1], manager.FindRegister(0x14));
            Assert.Null(manager.FindRegister("Test", "Missing"));
        }

        [Fact]
        public void RegisterWrite_IsRenderedInLogLine()
        {
            MockSession session = new MockSession();
            IRegister[] regs = CreateRegisters(session);
            // The root logger is process-wide, so its level is restored and its buffer cleared in
            // the finally block.
            ILogger logger = LogManager.RootLogger;
            LogLevel level = logger.LoggingLevel;
            try
            {
                logger.LoggingLevel = LogLevel.Fine;
                regs[0].Write32(0x1234);
                using (MemoryStream stream = new MemoryStream())
                {
                    logger.Flush(stream);
                    string text = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                    // 0x1234 is 4660 in decimal, so the line shows the value both ways, then
                    // offset 0x0010 and the register name.
                    Assert.Matches(@"WRITE Reg: +4660 \| +0x1234 +0x0010 Mod_Ctrl", text);
                }
            }
            finally
            {
                logger.LoggingLevel = level;
                logger.Clear();
            }
        }

        [Fact]
        public void RegTypeSizeAndForceRules()
        {
            MockSession session = new MockSession();
            IRegDriver driver = new PCIeRegDriver(new ISession[] { session }, AddressSpace.Bar0);
            // A 64-bit type gives an 8-byte register even though the class is Reg32.
            Reg32 reg64 = new Reg32("Mod_Ev", 0x20, null, RegType.RO64, driver);
            Reg32 setClr = new Reg32("Mod_Set", 0x40, null, RegType.WO16SetClr, driver);
            Assert.Equal(8, reg64.SizeInBytes);

            // The value needs more than 32 bits, so reading it back with In64 proves that the
            // upper word was written.
            reg64.Value64 = 0x123456789L;
            reg64.Apply(false);
            Assert.Equal(0x123456789L, session.In64(Bar0, 0x20));

            // A set/clear register is never rewritten by a forced apply, only when changed.
            session.Out32(Bar0, 0x40, 7);
            // The forced apply leaves the 7 written directly.
            setClr.Apply(true);
            Assert.Equal(7, session.In32(Bar0, 0x40));
            setClr.Value = 2;
            setClr.Apply(false);
            Assert.Equal(2, session.In32(Bar0, 0x40));
        }

        [Fact]
        public void WordArrayReadFillsTheCallersArrayFromItsStartIndex()
        {
            MockSession session = new MockSession();
            session.MoveOut32(Bar0, 0x100, 2, new[] { 5, 6 });
            int[] words = { 1, 2, 3, 4 };
            // ArrayRead reads the given count of words into the caller's array, starting at the
            // given index, and leaves the other elements alone: here positions 1–2 change.
            new PCIeRegDriver(new ISession[] { session }, AddressSpace.Bar0).ArrayRead(0x100, ref words, 1, 2);
            Assert.Equal(new[] { 1, 5, 6, 4 }, words);
            words = new[] { 1, 2, 3, 4 };
            // The memory-map driver keeps the same contract; with start index 2, positions 2–3
            // change.
            new MemoryMapRegDriver(new ISession[] { session }, AddressSpace.Bar0).ArrayRead(0x100, ref words, 2, 2);
            Assert.Equal(new[] { 1, 2, 5, 6 }, words);
        }

        [Fact]
        public void TypedFieldsAndVerifyBitFields()
        {
            IRegister[] regs = CreateRegisters(new MockSession());
            // Custom fields: looked up by name; a name the register lacks gives null.
            Reg32T<CommonStatusBF> custom = new Reg32T<CommonStatusBF>(regs[0], true);
            // The control register has no field by this name.
            Assert.Null(custom.Field(CommonStatusBF.SlugShadowBusy));
            Reg32T<CtrlBF> typed = new Reg32T<CtrlBF>(regs[0]);
            Assert.Same(regs[0].GetField((uint)CtrlBF.Mode), typed.Field(CtrlBF.Mode));

            // The fields built from the table pass verification.
            regs[0].VerifyBitFields();
            // The added field ends at bit 33, past the last bit of a 32-bit register, so the next
            // verification throws.
            new RegFactory(null, Reg32.ConstructReg).CreateBitFields(
                new BitFieldDefBase[] { new BitFieldDefBase(1, 30, 33) }, regs[0], "Mod", string.Empty);
            Assert.Throws<ArgumentException>(() => regs[0].VerifyBitFields());
        }
    }
}
