/*
 * Tests handling of Xilinx .bit files: parsing the header sections, a plug-in board writing a bit
 * file to the simulated carrier flash with progress and completion callbacks, and the JTAG IDCODE
 * check that rejects a file whose part does not match or an unknown code. BitFile builds a
 * synthetic file in memory and TempBitFile puts it in a uniquely named temporary file that each
 * test deletes. JtagPlugIn routes its JTAG registers through the static Driver, which the test
 * sets to a driver over its own MockSession before building the plug-in, so a value preloaded into
 * the TDO register is what the JTAG read returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Board;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Fpga;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using SimulatedModule;
using Xunit;

namespace Core.Tests.Flash
{
    public class FpgaTests
    {
        /// <summary>A .bit file: a fixed preamble, then sections a..d (2-byte length, text, 0) and e (4-byte length).</summary>
        private static byte[] BitFile(string part, byte[] bitstream, bool withSizeSection = true)
        {
            // The file opens with this fixed 13-byte preamble before the keyed sections.
            var file = new List<byte> { 0x00, 0x09, 0x0F, 0xF0, 0x0F, 0xF0, 0x0F, 0xF0, 0x0F, 0xF0, 0x00, 0x00, 0x01 };
            // The first text holds the design name and, after the semicolon, the UserID; the
            // parser returns them as two separate values.
            string[] texts = { "carrier_top.ncd;UserID=0x01020304", part, "2026/12/14", "06:30:00" };
            for (int i = 0; i < texts.Length; i++)
            {
                // Each section starts with its key letter, 'a' for the first text up to 'd' for
                // the last.
                file.Add((byte)('a' + i));
                // The 2-byte big-endian length counts the trailing zero, so an 8-character text
                // gives the bytes 0 and 9; the high byte is always 0, so each text must stay under
                // 255 characters.
                file.AddRange(new byte[] { 0, (byte)(texts[i].Length + 1) });
                file.AddRange(Encoding.ASCII.GetBytes(texts[i]));
                file.Add(0);
            }
            // Leaving out section 'e' makes the parser throw XilinxHeaderSectionNotFoundException,
            // as the second assert below checks.
            if (withSizeSection)
            {
                file.Add((byte)'e');
                // The bitstream length is written big-endian in 4 bytes; 10000 gives 00 00 27 10.
                file.AddRange(new[] { (byte)(bitstream.Length >> 24), (byte)(bitstream.Length >> 16), (byte)(bitstream.Length >> 8), (byte)bitstream.Length });
            }
            file.AddRange(bitstream);
            return file.ToArray();
        }

        private static string TempBitFile(byte[] content)
        {
            // A GUID in the name keeps parallel tests from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bit");
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void ParseBitFileInfoReadsTheHeaderSections()
        {
            XilinxBitFile.ParseBitFileInfo(BitFile("7k325tffg900", new byte[] { 0xFF, 0xFF, 0xAA, 0x99 }),
                out string design, out string userId, out string part, out string date, out string time, out int size);

            Assert.Equal(new[] { "carrier_top.ncd", "0x01020304", "7k325tffg900", "2026/12/14", "06:30:00" }, new[] { design, userId, part, date, time });
            // The size comes from section 'e', which equals the 4-byte bitstream length.
            Assert.Equal(4, size);
            Assert.Throws<XilinxHeaderSectionNotFoundException>(() => XilinxBitFile.ParseBitFileInfo(
                BitFile("7k325tffg900", new byte[] { 0xFF }, false), out design, out userId, out part, out date, out time, out size));
        }

        [Fact]
        public void BoardWritesABitFileToFlashAndReadsItsBuildDateBack()
        {
            // The module is built directly, not through the factory, and its session's simulation
            // is cast to MockModuleHardware to reach the flash bytes.
            var module = new MockModule(new CoreApiSession(), new MockSession(), null);
            var hw = (MockModuleHardware)((MockSession)module.PxiSessionBAR0).HardwareSimulation;
            var bitstream = new byte[10000];
            new Random(5).NextBytes(bitstream);
            byte[] content = BitFile("7k325tffg900", bitstream);
            string path = TempBitFile(content);
            // The plug-in writes through the carrier board's flash.
            var board = new BoardSimplePlugIn(null, module.GetBoard(CoreBoardIndex.Carrier).Flash, 2, null, null, null, null, DataSwapping.None, null, null, string.Empty, BoardVersionFormats.None);
            var progress = new List<int>();
            // Completion is reported through a callback, so the test waits on this event for up to
            // 30 seconds.
            var finished = new ManualResetEventSlim();
            Exception error = null;
            int written = 0;
            try
            {
                // The progress callback locks the list because it may run on another thread.
                board.WriteBitFileToFlash(path, null,
                    (description, done, total) => { lock (progress) progress.Add(done); },
                    (bytes, seconds, ex) => { written = bytes; error = ex; finished.Set(); });
                Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                File.Delete(path);
                module.Close();
            }

            Assert.Null(error);
            Assert.Equal(content.Length, written);
            // The file is 10097 bytes (92 header bytes, 5 for section 'e', 10000 of bitstream), so
            // progress is reported at 0, after one 8192-byte step, and at the end.
            Assert.Equal(new[] { 0, 8192, content.Length }, progress);
            // Flash holds the whole file, header included, from address 0.
            Assert.Equal(content, hw.FlashMemory[..content.Length]);
            // BuildDate joins the date and time sections with a colon.
            Assert.Equal("2026/12/14:06:30:00", board.Fpgas[0].BuildDate);
        }

        [Theory]
        [InlineData(0x10000000, typeof(BitFileProgrammingException))]            // recognized (device code 0), but not the file's part
        [InlineData(0x13651093, typeof(XilinxFpgaIDcodeNotRecognizedException))]
        public void PlugInReadsTheFpgaIdCodeOverJtag(int idCode, Type expected)
        {
            var session = new MockSession();
            // Preloads the TDO register so that the JTAG IDCODE read returns this value.
            session.Out32((short)AddressSpace.Bar0, JtagPlugIn.TdoOffset, idCode);
            // The static driver must be set before CreateSlugJtag runs, because that override
            // builds its registers on it.
            JtagPlugIn.Driver = new PCIeRegDriver(new ISession[] { session });
            // JTAG enable is bit 0 of the JtagCtrl register at offset 0x50.
            var enable = new BitField("JtagEnable", 0, 1, new Reg32("JtagCtrl", 0x50, null, JtagPlugIn.Driver));
            // The parent is a DispatchProxy whose calls all return defaults.
            var board = new JtagPlugIn(enable, DispatchProxy.Create<ICoreModule, DefaultModule>());
            // A 16-byte, all-zero bitstream is enough, because the check fails before any
            // programming.
            string path = TempBitFile(BitFile("7k325tffg900", new byte[16]));
            try
            {
                Assert.Throws(expected, () => board.WriteBitFileToFlashWithValidate(path, null, null, (b, s, e) => { }, true));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>A plug-in whose JTAG registers sit in BAR0 of the test's session.</summary>
        private class JtagPlugIn : BoardPlugIn
        {
            /// <summary>
            /// Public so the test can preload the ID code at the offset the plug-in reads.
            /// </summary>
            public const int TdoOffset = 0x48;

            /// <summary>
            /// Static because the override reads it; each theory case assigns it again.
            /// </summary>
            public static IRegDriver Driver;

            public JtagPlugIn(IBitField jtagEnable, ICoreModule parent)
                : base(null, null, null, 0, null, null, null, parent, jtagEnable, null, null, string.Empty, BoardVersionFormats.None, 0, 1)
            {
            }

            /// <summary>
            /// Builds the JTAG interface on TCK, TDI, TDO and TMS registers at BAR0 offsets 0x40,
            /// 0x44, 0x48 and 0x4C of the test's driver.
            /// </summary>
            protected override SlugJTAG CreateSlugJtag(IBitField jtagEnable, int jtagLoopPosition, int jtagLoopLength)
            {
                return new SlugJTAG(new Reg32("JtagTCK", 0x40, null, Driver), new Reg32("JtagTDI", 0x44, null, Driver),
                    new Reg32("JtagTDO", TdoOffset, null, Driver), new Reg32("JtagTMS", 0x4C, null, Driver), jtagEnable, jtagLoopPosition, jtagLoopLength);
            }
        }
    }
}
