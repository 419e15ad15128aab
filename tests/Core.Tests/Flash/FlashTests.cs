/*
 * Tests the flash layer of a simulated module: streams over block regions, region address
 * arithmetic across two block sizes, a file system of fixed-size nonvolatile files, board info
 * stored through it, and flash ids read from Atmel device registers. Most tests get the carrier
 * flash from CarrierFlash, which opens a fresh MockModule and keeps its simulated hardware in
 * mHardware, so asserts can inspect raw flash bytes. Dispose closes that module after each test.
 * xUnit builds a new instance for every test, so no field carries over between tests. The Numonyx
 * and Atmel tests build their own flash objects instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Board;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using SimulatedModule;
using Xunit;

namespace Core.Tests.Flash
{
    public class FlashTests : IDisposable
    {
        /// <summary>
        /// Only passed as the enum type to CreateRegArray, next to the three register definitions
        /// with indices 0, 1 and 2.
        /// </summary>
        private enum AtmelRegs { Cmd, Lock, Status }

        private MockModule mModule;
        private MockModuleHardware mHardware;

        public void Dispose()
        {
            // mModule stays null in tests that never call CarrierFlash, hence the null-conditional
            // close.
            mModule?.Close();
        }

        /// <summary>
        /// The carrier flash of the example's module on a new simulated device (mHardware); the
        /// module is closed after the test.
        /// </summary>
        private AbstractFlash CarrierFlash()
        {
            mModule = new MockModule(new CoreApiSession(), new MockSession(), null);
            // The simulated hardware is reached through the BAR0 session, which the mock module
            // backs with a MockSession.
            mHardware = (MockModuleHardware)((MockSession)mModule.PxiSessionBAR0).HardwareSimulation;
            return mModule.GetBoard(CoreBoardIndex.Carrier).Flash;
        }

        /// <summary>
        /// All three files share block 3: a 32-byte text file at offset 0, an unnamed 32-byte text
        /// file at offset 32, and a 256-byte binary file at offset 64.
        /// </summary>
        private static FlashFileSystem CreateFileSystem(AbstractFlash flash)
        {
            return new FlashFileSystem(flash, new List<NonvolatileFileInfo>
            {
                new NonvolatileFileInfo((int)NonvolatileFileID.SerialNumber, NonvolatileFileType.String, 3, 0, 32, "SerialNumber"),
                new NonvolatileFileInfo((int)NonvolatileFileID.BoardVersion, NonvolatileFileType.String, 3, 32, 32),
                new NonvolatileFileInfo((int)NonvolatileFileID.LicenseStore, NonvolatileFileType.Binary, 3, 64, 256, "LicenseStore"),
            });
        }

        [Fact]
        public void StreamWritesAcrossBuffersAndBlocksAndReadsBack()
        {
            var flash = CarrierFlash();
            Array.Clear(mHardware.FlashMemory);     // programmed bits: a block not erased first keeps zeros
            var data = new byte[3000];
            // A fixed seed keeps the payload the same on every run.
            new Random(7).NextBytes(data);

            using (var writer = new FlashStream(flash, 1, 2, FileAccess.Write))
            {
                // Blocks here are 0x10000 bytes, so 0x10000 - 0xFC00 = 0x400 bytes go to block 1
                // and the other 1976 to block 2. A write stream also refuses any seek.
                writer.Write(0xFC00u, data);    // 1 KiB in block 1, the rest in block 2
                Assert.Throws<FlashStreamException>(() => writer.Seek(0x40, SeekOrigin.Begin));
            }

            var back = new byte[data.Length];
            using (var reader = new FlashStream(flash, 1, 2, FileAccess.Read))
            {
                reader.Read(0xFC00u, back, back.Length);
            }
            Assert.Equal(data, back);
            // The raw address is the region's first block times the block size plus the offset: 1
            // * 0x10000 + 0xFC00 = 0x1FC00.
            Assert.Equal(data, mHardware.FlashMemory[0x1FC00..(0x1FC00 + data.Length)]);

            // A short write at an unaligned address leaves the rest of its 64 bytes erased, and a
            // read into an offset keeps the bytes before it.
            using (var writer = new FlashStream(flash, 4, 1, FileAccess.Write))
            {
                // Block 4 starts at 0x40000, so the 8 bytes land at 0x40010 inside the 64-byte
                // unit 0x40000 to 0x4003F.
                writer.Write(0x10u, data, 8);
            }
            Assert.Equal(data[..8], mHardware.FlashMemory[0x40010..0x40018]);
            Assert.All(mHardware.FlashMemory[0x40018..0x40040], b => Assert.Equal(0xFF, b));
            var part = new byte[16];
            using (var reader = new FlashStream(flash, 4, 1, FileAccess.Read))
            {
                // The buffer index is 8 and the count is 8, so part[0..8] must stay zero.
                reader.Read(0x10u, part, 8, 8);
            }
            Assert.Equal(new byte[8], part[..8]);
            Assert.Equal(data[..8], part[8..]);
        }

        [Fact]
        public void StreamRefusesAWritePastItsRegion()
        {
            var flash = CarrierFlash();
            using (var writer = new FlashStream(flash, 1, 1, FileAccess.Write))
            {
                // The region is one 0x10000-byte block; 0xFFC0 + 128 runs 0x40 past its end. A
                // seek to exactly the length is refused too.
                Assert.Throws<InternalApplicationException>(() => writer.Write(0xFFC0u, new byte[128]));
                Assert.Throws<InternalApplicationException>(() => writer.Seek(0x10000, SeekOrigin.Begin));
            }
            // Nothing erased or written, in or past the region (the module keeps its files in block 15).
            Assert.All(mHardware.FlashMemory[..0xF0000], b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void RegionAcrossTheBlockSizeChangeCountsEachSize()
        {
            // 127 blocks of 0x8000 followed by 8 of 0x20000. The region starts at block 126, so it
            // spans the last small block and the first large one: 0x8000 + 0x20000 bytes.
            var flash = new NumonyxFlash(127 * 0x8000 + 8 * 0x20000, 0x8000, 127, 0x20000, 8);
            using (var stream = new FlashStream(flash, 126, 2, FileAccess.Read))
            {
                Assert.Equal(0x8000 + 0x20000, stream.Length);
                Assert.Equal(0x8100, stream.Seek(0x8100, SeekOrigin.Begin));    // in the region's second block
            }

            // Advancing from the first-size block into the second-size one takes the larger size.
            var region = flash.OpenRegion(126, 2);
            // In every case below, the call returns true only when the advance reaches the next
            // block boundary. From 0, advancing 0x8000 hits it; a further 0x8000 stays inside the
            // 0x20000-byte block.
            Assert.True(region.IncNextRegionReadWriteAddress(0x8000));
            Assert.False(region.IncNextRegionReadWriteAddress(0x8000));
            Assert.Equal(1u, region.currentBlockNum);
            region.SetRegionAddress(0x100);     // back in the first-size block
            // 0x100 + 0x7F00 = 0x8000, exactly the end of the small block.
            Assert.True(region.IncNextRegionReadWriteAddress(0x7F00));
            region = flash.OpenRegion(126, 2);
            region.SetRegionAddress(0x8100);
            // 0x8100 + 0x8000 = 0x10100, still inside the large block that ends at 0x28000.
            Assert.False(region.IncNextRegionReadWriteAddress(0x8000));

            // A region wholly in second-size blocks.
            region = flash.OpenRegion(128, 2);
            // 0x20010 is one full 0x20000-byte block plus 0x10, giving block index 1 at offset
            // 0x10.
            region.SetRegionAddress(0x20010);
            Assert.Equal(1u, region.currentBlockNum);
            Assert.Equal(0x10u, region.nextBlockAddr);
            region.UpdateProgramTime(0.5);      // over the 0x20010 bytes from the region's start
            Assert.Equal(0.5 / 0x20010, region.programTimePerByte_sec);
        }

        [Fact]
        public void FileSystemKeepsTextAndBinaryFilesByIdAndListsThem()
        {
            var fs = CreateFileSystem(CarrierFlash());

            fs.WriteFile((int)NonvolatileFileID.SerialNumber, "MY12345678");
            fs.WriteFile((int)NonvolatileFileID.LicenseStore, new byte[] { 1, 2, 3, 4, 5, 6, 7 });

            // The binary write rewrote the shared block, so the text file must have been kept.
            Assert.Equal("MY12345678", fs.ReadFileAsString((int)NonvolatileFileID.SerialNumber));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, fs.ReadFileAsBinary((int)NonvolatileFileID.LicenseStore));
            // A text file that was never written reads back as an empty string.
            Assert.Equal(string.Empty, fs.ReadFileAsString((int)NonvolatileFileID.BoardVersion));
            // One line per file of the requested type, joined by newlines. The unnamed file shows
            // its id in the name field, and the absolute address is block 3 * 0x10000 plus the
            // file's offset.
            Assert.Equal("0,SerialNumber,String,3,0,0,0x30000,32\n1,1,String,3,32,0,0x30020,32", fs.Catalog(NonvolatileFileType.String));
            Assert.Equal("5,LicenseStore,Binary,3,64,0,0x30040,256", fs.Catalog(NonvolatileFileType.Binary));
            // The name match ignores case; an unknown name gives -1.
            Assert.Equal((int)NonvolatileFileID.LicenseStore, fs.Find("licensestore"));
            Assert.Equal(-1, fs.Find("Notes"));

            // A payload shorter than the four bytes read with the length prefix.
            fs.WriteFile((int)NonvolatileFileID.LicenseStore, new byte[] { 9 });
            Assert.Equal(new byte[] { 9 }, fs.ReadFileAsBinary((int)NonvolatileFileID.LicenseStore));

            // The file table has no id 9.
            var missing = Assert.Throws<ApplicationException>(() => fs.ReadFileAsBinary(9));
            Assert.Equal("NonvolatileFileId: 9 Not Found.", missing.Message);
            // 33 characters do not fit the 32-byte file.
            Assert.Throws<InvalidParameterException>(() => fs.WriteFile((int)NonvolatileFileID.SerialNumber, new string('x', 33)));
            // The file was declared Binary, so a text read is refused.
            Assert.Throws<InternalApplicationException>(() => fs.ReadFileAsString((int)NonvolatileFileID.LicenseStore));
        }

        [Fact]
        public void BoardInfoAppliesPendingValuesToItsFiles()
        {
            var flash = CarrierFlash();
            var fs = CreateFileSystem(flash);
            var info = new BoardInfo(fs, null, flash, BoardVersionFormats.ModLevel);
            // Clears any values already stored, so the test starts from empty files.
            info.Clear();

            info.PendingSerialNumber = "US1234";
            info.PendingBoardVersion = "1, 2, 3";
            info.Apply();

            // A second BoardInfo over the same file system shows that Apply wrote the values to
            // flash, not only to the object.
            var reread = new BoardInfo(fs, null, flash);
            Assert.Equal("US1234", reread.SerialNumber);
            Assert.Equal("1, 2, 3", reread.BoardVersion);

            info.PendingBoardVersion = "1.2";
            // Under ModLevel, "1, 2, 3" is accepted, but a dotted value and an eleven-field list
            // are both rejected.
            Assert.Throws<InvalidParameterException>(() => info.Apply());
            info.PendingBoardVersion = "1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11";
            Assert.Throws<InvalidParameterException>(() => info.Apply());
            // The failed Apply calls left the stored version unchanged.
            Assert.Equal("1, 2, 3", new BoardInfo(fs, null, flash).BoardVersion);
        }

        [Fact]
        public void AtmelFlashIdIsTakenFromTheDeviceRegisters()
        {
            var session = new MockSession();
            var driver = new PCIeRegDriver(new ISession[] { session });
            var factory = new RegFactory(null, Reg32.ConstructReg);
            // The command register is at BAR0 0x20, the second register at 0x24 and the status
            // register at 0x28. Busy and error are bits 0 and 1 of the status register.
            IRegister[] regs = factory.CreateRegArray(new[]
            {
                new RegDef(0, 0x20, typeof(CommonPluginFlashCmdBF), RegType.RW32),
                new RegDef(1, 0x24, null, RegType.RW32),
                new RegDef(2, 0x28, null, RegType.RW32),
            }, typeof(AtmelRegs), driver, "Mod");
            factory.CreateBitFields(new[] { new BitFieldDef(0, 0, 0, 3), new BitFieldDef(0, 1, 4, 11), new BitFieldDef(0, 2, 12, 31) }, regs, "Mod");
            // The flash reads its buffer from BAR0 0x1000, 0x800 bytes long.
            var flash = new AtmelFlash(new Buffer32("FlashBuf", AddressSpace.Bar0, 0x1000, 0x800, driver),
                new BitField("FlashError", 1, 1, regs[2]), new BitField("FlashBusy", 0, 1, regs[2]),
                new Reg32T<CommonPluginFlashCmdBF>(regs[0]), new Reg<int>(regs[1]));
            var info = new BoardInfo(null, null, flash);
            Assert.Equal(2, session.In32((short)AddressSpace.Bar0, 0x28) & 2);    // the error bit's clear pulse

            var deviceRegisters = new byte[128];
            // i * 3 wraps at 256, giving a known, varied 128-byte pattern in the buffer that the
            // id is read from.
            for (int i = 0; i < deviceRegisters.Length; i++)
                deviceRegisters[i] = (byte)(i * 3);
            session.MoveOut8((short)AddressSpace.Bar0, 0x1000, 128, deviceRegisters);
            ulong id = info.FlashID;

            // A zero id is refused by the secure settings, and the id must follow the chip.
            Assert.NotEqual(0UL, id);
            // Reading the id twice with the buffer unchanged gives the same value.
            Assert.Equal(id, info.FlashID);
            // Flipping one bit of byte 100 must change the id, so the id depends on that byte.
            deviceRegisters[100] ^= 1;
            session.MoveOut8((short)AddressSpace.Bar0, 0x1000, 128, deviceRegisters);
            Assert.NotEqual(id, info.FlashID);
        }
    }
}
