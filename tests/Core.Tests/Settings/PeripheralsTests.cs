/*
 * Tests how the peripheral manager names its peripherals and memory blocks, and an LED peripheral
 * that writes a colour through three 4-bit fields of one register. RegFactory builds the register
 * and its fields from a register definition and bit-field definitions indexed by the private
 * enums. They sit over a PCIe register driver on a mock session, and the test reads that session's
 * Bar0 back.
 */
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Memory;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Peripherals;
using Keysight.ModularInstruments.Core.Register;
using Xunit;

namespace Core.Tests.Settings
{
    public class PeripheralsTests
    {
        /// <summary>
        /// Enum values index both the definitions and the resulting register array.
        /// </summary>
        private enum Regs { Led }

        private enum LedBits { Red, Green, Blue }

        private class FanControl : AbstractPeripheral
        {
            /// <summary>
            /// Only marks the peripheral initialized, since the manager test needs nothing more
            /// than its name.
            /// </summary>
            public override void Initialize(bool IsPowerOn)
            {
                IsInitialized = true;
            }
        }

        [Fact]
        public void ManagerNamesPeripheralsAndMemoryBlocks()
        {
            var session = new MockSession();
            IPeripheralManager manager = new CorePeripheralManager(
                new IPeripheralApi[] { new FanControl() },
                new IMemoryBlock[] { new SimpleMemoryBlock("Capture", 4096, session, AddressSpace.Bar0, false) });

            Assert.Equal(1, manager.PeripheralCount);
            // The name is the class name. An index out of range gives an empty string, for memory
            // blocks as well.
            Assert.Equal("FanControl", manager.GetPeripheralName(0));
            Assert.Equal(string.Empty, manager.GetPeripheralName(1));
            Assert.Equal(1, manager.MemoryBlockCount);
            Assert.Equal("Capture", manager.GetMemoryBlockName(0));
            Assert.Equal(string.Empty, manager.GetMemoryBlockName(-1));
        }

        [Fact]
        public void LedColourIsWrittenThroughItsBitFields()
        {
            var session = new MockSession();
            var driver = new PCIeRegDriver(new ISession[] { session });
            var factory = new RegFactory(null, Reg32.ConstructReg);
            // The Led register sits at byte offset 0x40, with fields typed by LedBits.
            IRegister[] registers = factory.CreateRegArray(new[] { new RegDef((int)Regs.Led, 0x40, typeof(LedBits)) }, typeof(Regs), driver, "Mod");
            // Each definition gives an id followed by first and last bit, inclusive: red 0 to 3,
            // green 4 to 7, blue 8 to 11.
            factory.CreateBitFields(new[]
            {
                new BitFieldDefBase((int)LedBits.Red, 0, 3),
                new BitFieldDefBase((int)LedBits.Green, 4, 7),
                new BitFieldDefBase((int)LedBits.Blue, 8, 11),
            }, registers, "Mod");
            IRegister led = registers[(int)Regs.Led];

            // Fields 0, 1 and 2 are red, green and blue in definition order. The using block
            // disposes the api afterwards.
            using (var api = new SimpleLedApi("Front", led.Fields[0], led.Fields[1], led.Fields[2]))
            {
                // Orange is (255, 165, 0): each component scaled onto a 4-bit field.
                api.ColorName = "Orange";
                api.Apply();
                // Each 255 maps to 15. Red 255 gives 0xF in bits 0 to 3, green 165 * 15 / 255 ≈
                // 9.7 rounds to 0xA in bits 4 to 7, and blue 0 gives 0, making 0x0AF.
                Assert.Equal(0x0AF, session.In32((short)AddressSpace.Bar0, 0x40));
                // The name reads back as it was set.
                Assert.Equal("Orange", api.ColorName);
            }
        }
    }
}
