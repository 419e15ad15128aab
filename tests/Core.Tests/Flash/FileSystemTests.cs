/*
 * Checks that BasicFileSystem writes its files to a backing stream and that a new instance loads
 * them again, with or without the legacy-named catalogue, and that a store larger than the
 * capacity is refused without touching the stream. Lookups by name and by pattern are checked on
 * the reloaded copy.
 */
using System;
using System.IO;
using System.Linq;
using Keysight.ModularInstruments.Core.FileSystem;
using Xunit;

namespace Core.Tests.Flash
{
    public class FileSystemTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]     // the catalogue is written with the legacy-named types old readers know
        public void StoredFilesLoadIntoANewFileSystem(bool legacyCatalog)
        {
            var store = new MemoryStream();
            // One MemoryStream serves as both read and write store, with a 4096-byte capacity.
            var fs = new BasicFileSystem(store, store, 4096, null, legacyCatalog);
            fs.Write("FIR_LowPass", new byte[] { 1, 2, 3 });
            fs.Write("FIR_HighPass", new byte[] { 4, 5 });
            Assert.True(fs.IsDirty);
            fs.StoreToBackingStore();
            // Storing clears the dirty flag that the writes set.
            Assert.False(fs.IsDirty);

            // The copy is loaded from a snapshot of the stored bytes with no write stream.
            var loaded = new BasicFileSystem(new MemoryStream(store.ToArray()), null, 4096);
            // Name lookup ignores case: "fir_lowpass" finds the file written as "FIR_LowPass".
            Assert.Equal(new byte[] { 1, 2, 3 }, loaded.Read("fir_lowpass"));
            Assert.Equal(new byte[] { 4, 5 }, loaded.Read("FIR_HighPass"));
            // FindFiles takes a pattern and ignores case, so "^fir_" matches both files and "high"
            // only one.
            Assert.Equal(new[] { "FIR_HighPass", "FIR_LowPass" }, loaded.FindFiles("^fir_").Select(f => f.Name).OrderBy(n => n));
            Assert.Equal("FIR_HighPass", Assert.Single(loaded.FindFiles("high")).Name);
            // Reading a name that was never written throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => loaded.Read("Notes"));
        }

        [Fact]
        public void AStoreLargerThanTheCapacityIsRefused()
        {
            var store = new MemoryStream();
            var fs = new BasicFileSystem(store, store, 256);
            var big = new byte[1024];
            new Random(3).NextBytes(big);   // random data does not compress below the capacity
            fs.Write("Big", big);

            // The exact base Exception type is expected from an oversized store.
            Assert.Throws<Exception>(() => fs.StoreToBackingStore());
            // A refused store leaves the file system dirty and writes nothing to the stream.
            Assert.True(fs.IsDirty);
            Assert.Equal(0, store.Length);
        }
    }
}
