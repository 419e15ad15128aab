/*
 * Checks the reader and writer bookkeeping of CoreStreaming through a subclass that sets its
 * reader and writer arrays in the constructor. The arrays come back as the same instances.
 * Selected readers and writers return what was set. With no readers, reading the selected reader
 * throws PropertyNotSupportedException.
 */
using Keysight.ModularInstruments.Core.Streaming;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Streaming;
using Xunit;

namespace Core.Tests.Modulation
{
    public class StreamingTests
    {
        /// <summary>
        /// Empty types are enough because the tests only compare references.
        /// </summary>
        private class Reader : IStreamReader { }
        private class Writer : IStreamWriter { }

        private class DeviceStreaming : CoreStreaming
        {
            public DeviceStreaming(IStreamReader[] readers, IStreamWriter[] writers)
            {
                // The arrays are kept as given, which Assert.Same below relies on.
                StreamReaders = readers;
                StreamWriters = writers;
            }
        }

        [Fact]
        public void HandsOutTheReadersAndWritersItWasGiven()
        {
            var readers = new IStreamReader[] { new Reader(), new Reader() };
            var writers = new IStreamWriter[] { new Writer() };
            var streaming = new DeviceStreaming(readers, writers);

            Assert.Same(readers, streaming.StreamReaders);
            Assert.Same(writers, streaming.StreamWriters);
            streaming.SelectedStreamReader = readers[1];
            streaming.SelectedStreamWriter = writers[0];
            Assert.Same(readers[1], streaming.SelectedStreamReader);
            Assert.Same(writers[0], streaming.SelectedStreamWriter);
        }

        [Fact]
        public void SelectionIsRefusedWithoutReaders()
        {
            var streaming = new DeviceStreaming(new IStreamReader[0], new IStreamWriter[] { new Writer() });
            // With an empty reader array, the getter throws instead of returning anything.
            Assert.Throws<PropertyNotSupportedException>(() => streaming.SelectedStreamReader);
        }
    }
}
