/*
 * Saves a fixture loss table to a binary file in a temporary folder and loads it back, then checks
 * the loaded copy. The checks cover interpolation between points, held offsets past both ends,
 * offset lists that depend on the carrier, and a malformed file that leaves the previous table
 * active. Both tests get their table from SavedAndLoaded, so every check runs on data that went
 * through the file. xUnit creates a new instance for each test, so each test gets a fresh folder,
 * and Dispose deletes it.
 */
using System;
using System.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.DspLib;
using Keysight.ModularInstruments.Core.Instrument;
using Xunit;

namespace Core.Tests.Modulation
{
    public class FixtureLossTableTests : IDisposable
    {
        /// <summary>
        /// Each instance creates its own folder, and Dispose removes it together with its files.
        /// </summary>
        private readonly string mFolder = Directory.CreateTempSubdirectory("fixtureloss").FullName;

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private FixtureLossTable SavedAndLoaded()
        {
            var table = new FixtureLossTable();
            // The frequencies are given out of order. GetTable later returns them sorted as 1, 2
            // and 3 GHz, and the interpolation results show that each offset moved with its
            // frequency.
            table.SetTable("cable", new[] { 2e9, 1e9, 3e9 }, new[] { -3.0, -1.0, -4.0 });
            string path = Path.Combine(mFolder, "cable.bin");
            table.Save(path);

            var loaded = new FixtureLossTable();
            // Load returns the name stored in the file.
            Assert.Equal("cable", loaded.Load(path));
            return loaded;
        }

        [Fact]
        public void LoadedTableInterpolatesAndHoldsItsEdgeOffsets()
        {
            var table = SavedAndLoaded();
            double offset;
            // A loaded table is disabled until Enabled is set, so GetOffset reports false.
            Assert.False(table.GetOffset(1.5e9, out offset));

            table.Enabled = true;
            Assert.True(table.GetOffset(1.5e9, out offset));
            // 1.5 GHz is halfway between 1 GHz (-1) and 2 GHz (-3), so -1 + 0.5 * (-2) = -2.
            // Likewise, 2.5 GHz gives -3.5.
            Assert.Equal(-2.0, offset, 9);
            Assert.True(table.GetOffset(2.5e9, out offset));
            Assert.Equal(-3.5, offset, 9);
            // Below the first point and above the last, the edge offset is held rather than
            // extrapolated.
            Assert.True(table.GetOffset(0.5e9, out offset));
            Assert.Equal(-1.0, offset);
            Assert.True(table.GetOffset(4e9, out offset));
            Assert.Equal(-4.0, offset);

            // A flatness list is relative to the carrier, so a new carrier gives a new list.
            object list = null;
            // The list is reused through ref. The same frequencies at a different carrier must
            // give a different first entry.
            Assert.True(table.GetOffsetList(1e9, 1e9, 1e9, 3, ref list));
            var atFirstCarrier = ((Complex[])list)[0];
            Assert.True(table.GetOffsetList(1e9, 1e9, 2e9, 3, ref list));
            Assert.NotEqual(atFirstCarrier, ((Complex[])list)[0]);
        }

        [Fact]
        public void MalformedFileRaisesLoadExceptionAndKeepsTheActiveTable()
        {
            var table = SavedAndLoaded();
            string path = Path.Combine(mFolder, "bad.bin");
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("bad");
                writer.Write(1e9);
            }

            // The file holds a name and one number but not the layout Load expects, so Load throws
            // its own exception type.
            Assert.Throws<FixtureLossTableLoadException>(() => table.Load(path));

            string name;
            double[] frequency, offset;
            table.GetTable(out name, out frequency, out offset);
            // The failed Load left the earlier table in place, with its frequencies still sorted.
            Assert.Equal("cable", name);
            Assert.Equal(new[] { 1e9, 2e9, 3e9 }, frequency);
        }
    }
}
