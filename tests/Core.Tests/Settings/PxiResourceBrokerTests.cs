/*
 * Tests the broker that assigns PXI trigger lines to producer and consumer modules. It notifies
 * subscribers when a connection changes, and AUTO_ASSIGNED picks the first free line. A line held
 * by one producer is refused to another, and disconnecting frees it. Reusing a tag releases the
 * line the tag held, and a second bus segment assigns lines of its own.
 */
using System.Collections.Generic;
using Keysight.ModularInstruments.Core.PxiResources;
using Xunit;

namespace Core.Tests.Settings
{
    public class PxiResourceBrokerTests
    {
        /// <summary>
        /// Every notification is recorded, so the test can check which subscriber got what and in
        /// which order.
        /// </summary>
        private class Subscriber : IPxiResourceChangedSubscriber
        {
            public readonly List<PxiResourceChangedEventArgs> Changes = new List<PxiResourceChangedEventArgs>();

            public Subscriber(string id)
            {
                PxiResourceID = id;
            }

            /// <summary>
            /// The producer and consumer identifiers below reuse these IDs, and each subscriber
            /// receives the notifications for its own side.
            /// </summary>
            public string PxiResourceID { get; private set; }

            public void OnPxiResourceChanged(PxiResourceChangedEventArgs args)
            {
                Changes.Add(args);
            }
        }

        [Fact]
        public void BrokerConnectsNotifiesRefusesConflictAndFreesOnDisconnect()
        {
            var broker = new PxiResourceBroker();
            var source = new Subscriber("PXI0::3");
            var sink = new Subscriber("PXI0::5");
            broker.Subscribe(source);
            broker.Subscribe(sink);
            var producer = new PxiUniqueIdentifier(source.PxiResourceID, 3, "M0001A");
            var consumer = new PxiUniqueIdentifier(sink.PxiResourceID, 5, "M0002A");

            // AUTO_ASSIGNED asks the broker to choose a line, which is written back through ref.
            // With nothing connected, it picks TTL_TRIGGER0.
            var line = PxiResources.AUTO_ASSIGNED;
            broker.ConnectBrokeredResource(producer, consumer, PxiResourceTypes.TTL_TRIGGER, ref line, "start");
            Assert.Equal(PxiResources.TTL_TRIGGER0, line);
            // The producer side is told ConnectProducer, and the consumer side learns the line it
            // was given.
            Assert.Equal(PxiResourceChangedEventTypes.ConnectProducer, Assert.Single(source.Changes).ChangedEvent);
            Assert.Equal(PxiResources.TTL_TRIGGER0, Assert.Single(sink.Changes).Resource);

            var other = new PxiUniqueIdentifier("PXI0::7", 7, "M0003A");
            var taken = PxiResources.TTL_TRIGGER0;
            // A different producer asking for TTL_TRIGGER0 by number is refused while the line is
            // in use.
            var refused = Assert.Throws<PxiResourceException>(() => broker.ConnectBrokeredResource(other, consumer, PxiResourceTypes.TTL_TRIGGER, ref taken, "sync"));
            Assert.Equal("The PXI resource TTL TRIGGER:TTL TRIGGER 0 is already used", refused.Message);

            // After the disconnect the consumer is told DisconnectConsumer and the line is free,
            // so the same request now succeeds.
            broker.DisconnectBrokeredResource(producer, consumer, PxiResourceTypes.TTL_TRIGGER, line, "start");
            Assert.Equal(PxiResourceChangedEventTypes.DisconnectConsumer, sink.Changes[1].ChangedEvent);
            broker.ConnectBrokeredResource(other, consumer, PxiResourceTypes.TTL_TRIGGER, ref taken, "sync");
            Assert.Equal(PxiResources.TTL_TRIGGER0, taken);

            // Reusing a tag with another producer releases the line the tag held.
            var again = PxiResources.AUTO_ASSIGNED;
            // TTL_TRIGGER0, the only line in use, is held under tag "sync". Connecting another
            // producer with that tag releases it first, so auto-assignment lands on TTL_TRIGGER0
            // again.
            broker.ConnectBrokeredResource(producer, consumer, PxiResourceTypes.TTL_TRIGGER, ref again, "sync");
            Assert.Equal(PxiResources.TTL_TRIGGER0, again);

            // A second bus segment has trigger lines of its own.
            broker.BusSegment(PxiBusSegments.SEGMENT2, 7, 12);
            var segmentLine = PxiResources.AUTO_ASSIGNED;
            // TTL_TRIGGER0 is still in use on the first segment, yet this connection to the
            // consumer at PXI0::8 also gets TTL_TRIGGER0, because the second segment has lines of
            // its own.
            broker.ConnectBrokeredResource(other, new PxiUniqueIdentifier("PXI0::8", 8, "M0002A"), PxiResourceTypes.TTL_TRIGGER, ref segmentLine, "segment");
            Assert.Equal(PxiResources.TTL_TRIGGER0, segmentLine);
        }
    }
}
