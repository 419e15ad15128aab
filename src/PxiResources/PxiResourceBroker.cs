using System;
using System.Collections.Generic;
using System.Text;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.PxiResources {
    //*****************************************************************************
    #region Supporting Tuples
    //*****************************************************************************
    public class PxiUniqueIdentifier {

        /// <summary>
        /// Identity for broker bookkeeping is the resource ID plus slot; Model is carried for
        /// display and for model-level hints only.
        /// </summary>
        public PxiUniqueIdentifier(string pxiResourceID, int slot, string model) {
            this.PxiResourceID = pxiResourceID;
            this.Slot = slot;
            this.Model = model;
        }

        public string PxiResourceID { get; private set; }

        public int Slot { get; private set; }

        public string Model { get; private set; }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append(Model).Append(" ").Append(PxiResourceID);

            return sb.ToString();
        }

        /// <summary>
        /// Model is deliberately ignored, so two identifiers with the same resource ID and slot
        /// match even if their models differ; consumer lists rely on this for Contains and Remove.
        /// </summary>
        public override bool Equals(object obj) {
            PxiUniqueIdentifier castObj = obj as PxiUniqueIdentifier;

            return castObj != null &&
                this.PxiResourceID == castObj.PxiResourceID &&
                this.Slot == castObj.Slot;
        }

        /// <summary>
        /// Hashing on Slot alone stays consistent with Equals, because equal identifiers always
        /// share a slot; identifiers in the same slot only share a bucket.
        /// </summary>
        public override int GetHashCode() {
            return this.Slot;
        }

    }//end pxi unique identifier class

    public class ResourceConnectedModules {

        public ResourceConnectedModules(PxiUniqueIdentifier producer, PxiUniqueIdentifier consumer, PxiResources resource) {
            this.Producer = producer;
            this.Consumer = consumer;
            this.Resource = resource;
        }

        public PxiUniqueIdentifier Producer { get; private set; }

        public PxiUniqueIdentifier Consumer { get; private set; }

        public PxiResources Resource { get; private set; }

    }//end ResourceConnectModule class

    public class ResourceHint {

        /// <summary>
        /// A hint maps a producer/consumer pair and tag to a preferred resource. The IDs may be
        /// model names or resource IDs, since AssignResource compares them against both.
        /// </summary>
        internal ResourceHint(string producerID, string consumerID, string tag, PxiResourceTypes pxiType, PxiResources resource) {
            this.ProducerID = producerID;
            this.ConsumerID = consumerID;
            this.Tag = tag;
            this.Resource = resource;
            this.PxiType = pxiType;
        }

        internal string Tag { get; private set; }

        internal PxiResourceTypes PxiType { get; private set; }

        internal PxiResources Resource { get; private set; }

        internal string ConsumerID { get; private set; }

        internal string ProducerID { get; private set; }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("Type: ").Append(PxiType.GetAttribute()).Append(" ");
            builder.Append("Resource: ").Append(Resource.GetAttribute());
            builder.Append(" [").Append(Tag).Append("] ");
            builder.Append(ProducerID).Append("-->").Append(ConsumerID);

            return builder.ToString();
        }


    }//end ResourceHint class
    #endregion

    #region Resource Broker

    //*****************************************************************************

    /// <summary>
    /// This class handles peripherals interaction with communication triggers.  Communication triggers are physical triggers resources that 
    /// interconnect peripherals with common capabilities.  A common capability is an event producer or consumer.  The allocates a trigger 
    /// resource to an event producer and an event consumer based on an automatically assigned or manually specifed trigger physical resource.
    /// High level drivers like M9202A leverage this builder class to assemble specialty applications by allocation triggers to 
    /// this class.
    /// </summary>
    public class PxiResourceBroker {

        //define producers and consumers track LUTs
        private readonly Dictionary<PhysicalResource, List<PxiUniqueIdentifier>> mConsumedResources = new Dictionary<PhysicalResource, List<PxiUniqueIdentifier>>();
        private readonly Dictionary<PhysicalResource, PxiUniqueIdentifier> mProducedResources = new Dictionary<PhysicalResource, PxiUniqueIdentifier>();
        private readonly Dictionary<string, ResourceConnectedModules> mConnections = new Dictionary<string, ResourceConnectedModules>();
        private readonly List<ResourceHint> mHints = new List<ResourceHint>();

        private readonly List<IPxiResourceChangedSubscriber> mSubscribers = new List<IPxiResourceChangedSubscriber>(4);
        private readonly List<BusSegmentation> mSegmentations = new List<BusSegmentation>(4);

        //define default segments
        public PxiResourceBroker() {
            //define a default segmentation accross all slots
            mSegmentations.Add(new BusSegmentation(PxiBusSegments.SEGMENT1, 1, 254));

            //establish the default resource pool shared by all segments.  If we want to have specific resources predefined for a 
            //specific segment, then we will need to place more complex segment structures
            mConsumedResources.Add(new PhysicalResource(PxiBusSegments.SEGMENT1, PxiResources.TTL_TRIGGER0), new List<PxiUniqueIdentifier>());
            mConsumedResources.Add(new PhysicalResource(PxiBusSegments.SEGMENT1, PxiResources.TTL_TRIGGER1), new List<PxiUniqueIdentifier>());
            mConsumedResources.Add(new PhysicalResource(PxiBusSegments.SEGMENT1, PxiResources.TTL_TRIGGER2), new List<PxiUniqueIdentifier>());
            mConsumedResources.Add(new PhysicalResource(PxiBusSegments.SEGMENT1, PxiResources.TTL_TRIGGER3), new List<PxiUniqueIdentifier>());
            mConsumedResources.Add(new PhysicalResource(PxiBusSegments.SEGMENT1, PxiResources.TTL_TRIGGER4), new List<PxiUniqueIdentifier>());
            mConsumedResources.Add(new PhysicalResource(PxiBusSegments.SEGMENT1, PxiResources.TTL_TRIGGER5), new List<PxiUniqueIdentifier>());
            mConsumedResources.Add(new PhysicalResource(PxiBusSegments.SEGMENT1, PxiResources.TTL_TRIGGER6), new List<PxiUniqueIdentifier>());
            mConsumedResources.Add(new PhysicalResource(PxiBusSegments.SEGMENT1, PxiResources.TTL_TRIGGER7), new List<PxiUniqueIdentifier>());
            foreach (PxiBusSegments extraSegment in new PxiBusSegments[] { PxiBusSegments.SEGMENT2, PxiBusSegments.SEGMENT3 }) {
                foreach (PxiResources trigger in new PxiResources[] { PxiResources.TTL_TRIGGER0, PxiResources.TTL_TRIGGER1, PxiResources.TTL_TRIGGER2, PxiResources.TTL_TRIGGER3,
                    PxiResources.TTL_TRIGGER4, PxiResources.TTL_TRIGGER5, PxiResources.TTL_TRIGGER6, PxiResources.TTL_TRIGGER7 }) {
                    mConsumedResources.Add(new PhysicalResource(extraSegment, trigger), new List<PxiUniqueIdentifier>());
                }
            }

            //this is a workaround to force the ALC resources onto specific triggers.  This is to match legacy trigger assignments until the
            //the AFG design is modified.  The purpose is to force the PULSE output onto TRIG6 and the ALC output onto TRIG7.
            mHints.Add(new ResourceHint("M9311B", "M9312A", "PULSE TRIGGER", PxiResourceTypes.TTL_TRIGGER, PxiResources.TTL_TRIGGER6));
            mHints.Add(new ResourceHint("M9311B", "M9312A", "ALC TRIGGER", PxiResourceTypes.TTL_TRIGGER, PxiResources.TTL_TRIGGER7));
        }

        /// <summary>
        /// Type and resource are given as description strings and parsed into enums. Replacement
        /// matches on source, destination, tag and type but not resource, so a second hint for the
        /// same pair and tag replaces the first rather than adding to it.
        /// </summary>
        public void AddHint(string source, string destination, string tag, string type, string resource) {
            //we need to parse our string into enumeration and then cache the hint.  We remove the prior hint in case one already exists
            //that has the same source, destination, tag and type
            PxiResourceTypes hintType = (PxiResourceTypes)Description.FindByDescription(type, typeof(PxiResourceTypes));
            PxiResources hintResource = (PxiResources)Description.FindByDescription(resource, typeof(PxiResources)); ;

            int removeIndex = -1;

            //search
            for (int i = 0; i < mHints.Count; i++) {
                ResourceHint existingHint = mHints[i];

                if ((source == existingHint.ProducerID) && (destination == existingHint.ConsumerID) && (tag == existingHint.Tag) &&
                    (hintType == existingHint.PxiType)) {
                    removeIndex = i;
                    break;
                }
            }//next hint to remove

            if (removeIndex > -1) {
                mHints.RemoveAt(removeIndex);
            }

            mHints.Add(new ResourceHint(source, destination, tag, hintType, hintResource));

        }

        /// <summary>
        /// Builds a readable dump of subscribers, hints, segments, producers and consumers.
        /// Resources with no consumers are left out of the consumer section.
        /// </summary>
        public string Digest() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Subscribing PXI modules").AppendLine();
            foreach (IPxiResourceChangedSubscriber pxiModule in mSubscribers) {
                sb.Append("     ").AppendLine(pxiModule.PxiResourceID);
            }//next PXI module

            sb.AppendLine();
            sb.AppendLine("Defined hints");
            foreach (ResourceHint currentHint in mHints) {
                sb.Append("     ").AppendLine(currentHint.ToString());
            }

            sb.AppendLine();
            sb.AppendLine("Segmentation");
            foreach (BusSegmentation segmentation in mSegmentations) {
                sb.Append(segmentation.Segment.GetAttribute()).Append(":").AppendFormat("[{0}-{1}]", segmentation.StartSlot, segmentation.EndSlot).AppendLine();
            }

            sb.AppendLine();
            sb.AppendLine("PXI Resource Event Publishers");
            foreach (KeyValuePair<PhysicalResource, PxiUniqueIdentifier> resource in mProducedResources) {
                sb.Append("     ").Append(resource.Value).Append("-->").AppendLine(resource.Key.ToString());
            }//next resource

            sb.AppendLine();
            sb.AppendLine("PXI Resource Event Consumers");
            foreach (KeyValuePair<PhysicalResource, List<PxiUniqueIdentifier>> consumer in mConsumedResources) {

                if (consumer.Value.Count > 0) {
                    sb.Append("     ").Append(consumer.Key).Append("-->");
                    foreach (PxiUniqueIdentifier pxiConsumer in consumer.Value) {
                        sb.Append(pxiConsumer).Append(",");
                    }//next consumer
                    sb.AppendLine();
                }
            }//next consumed resource

            return sb.ToString();
        }

        /// <summary>
        /// Adding the same subscriber twice has no effect, so it is notified once per event.
        /// </summary>
        public void Subscribe(IPxiResourceChangedSubscriber subscriber) {
            lock (mSubscribers) {
                if (!mSubscribers.Contains(subscriber)) {
                    mSubscribers.Add(subscriber);
                }
            }//end lock
        }

        public void UnSubscribe(IPxiResourceChangedSubscriber subscriber) {
            lock (mSubscribers) {
                if (mSubscribers.Contains(subscriber)) {
                    mSubscribers.Remove(subscriber);
                }
            }//end lock
        }

        /// <summary>
        /// The key is built from the segment serving the consumer's slot. Only segment/resource
        /// pairs seeded in the constructor exist in the dictionary, so any other pair throws
        /// KeyNotFoundException from the indexer.
        /// </summary>
        public void RegisterConsumer(PxiUniqueIdentifier consumer, PxiResources resource) {
            lock (mConsumedResources) {
                PhysicalResource key = new PhysicalResource(GetSegment(consumer.Slot), resource);
                //we need to add the consumer to exist consumer list
                if (!mConsumedResources[key].Contains(consumer)) {
                    mConsumedResources[key].Add(consumer);
                }
            }//end lock
        }

        public void UnregisterConsumer(PxiUniqueIdentifier consumer, PxiResources resource) {
            lock (mConsumedResources) {
                PhysicalResource key = new PhysicalResource(GetSegment(consumer.Slot), resource);
                mConsumedResources[key].Remove(consumer);
            }//end lock
        }

        /// <summary>
        /// The first producer to claim a resource keeps it. If the resource is already used by a
        /// producer or consumer, the call silently records nothing.
        /// </summary>
        public void RegisterProducer(PxiUniqueIdentifier producer, PxiResources resource) {
            lock (mConsumedResources) {
                lock (mProducedResources) {
                    PhysicalResource key = new PhysicalResource(GetSegment(producer.Slot), resource);
                    //we only record the producer if the resource is still free
                    if (!IsResourceUsed(key)) {
                        mProducedResources.Add(key, producer);
                    }
                }//end lock
            }//end lock
        }

        /// <summary>
        /// The entry is removed only when the recorded producer equals this one, so one module
        /// cannot release a resource held by another.
        /// </summary>
        public void UnregisterProducer(PxiUniqueIdentifier producer, PxiResources resource) {
            lock (mProducedResources) {
                PxiUniqueIdentifier recordedProducer;
                PhysicalResource key = new PhysicalResource(GetSegment(producer.Slot), resource);

                if (mProducedResources.TryGetValue(key, out recordedProducer)) {
                    if (recordedProducer.Equals(producer)) {
                        mProducedResources.Remove(key);
                    }
                }
            }//end lock
        }

        /// <summary>
        /// Candidates are taken in enum declaration order, and a resource qualifies when its
        /// description contains the type's description as a substring. With no free match, this
        /// throws instead of returning a value.
        /// </summary>
        private PxiResources FindNextAvailableResource(PxiBusSegments segment, PxiResourceTypes resourceType) {

            /* documentation: 
             * 
             * MSDN : http://msdn.microsoft.com/en-us/library/system.enum.getvalues.aspx
             * 
             */

            PxiResources[] supportedResources = (PxiResources[])Enum.GetValues(typeof(PxiResources));

            foreach (PxiResources currentResource in supportedResources) {

                PhysicalResource candidate = new PhysicalResource(segment, currentResource);

                //if our trigger type string is not contained in the resources string, then we can just continue this iteration.
                //if our physical resource is not currently assigned to a consumer, or producer, then we will return it as available
                if (currentResource.GetAttribute().Contains(resourceType.GetAttribute()) &&
                    !IsResourceUsed(candidate)) {
                    return currentResource;
                }

            }//next current resource

            throw new PxiResourceException("Unable to find an available PXI resource");
        }

        //determines if this particular resource has already been applied to a producer or consumer.
        private bool IsResourceUsed(PhysicalResource candidate) {
            lock (mConsumedResources) {
                lock (mProducedResources) {
                    return (mProducedResources.ContainsKey(candidate) || (mConsumedResources[candidate].Count > 0));
                }
            }//end lock
        }

        /// <summary>
        /// Investigates the requested resource and consumer list to determine if requested is a candidate for association.
        /// <para></para>
        /// Asserts exceptions if not
        /// </summary>
        private PxiResources AssignResource(PxiUniqueIdentifier producer, PxiUniqueIdentifier consumer, PxiResourceTypes resourceType, PxiResources requested) {
            // Holding both locks makes the check and the registration one atomic step, so two
            // callers cannot claim the same free resource.
            lock (mConsumedResources) {
                lock (mProducedResources) {
                    PxiResources resource = requested;
                    PxiBusSegments segment = GetSegment(producer.Slot);

                    // The segment comes from the producer's slot only; the consumer is registered
                    // on that same segment key, even if its own slot lies in another segment.
                    if (requested == PxiResources.AUTO_ASSIGNED) {
                        // This runs first and throws when nothing is free, even if a hint would
                        // have named a free resource.
                        resource = FindNextAvailableResource(segment, resourceType);

                        //apply hint for the specific model provided
                        foreach (ResourceHint hint in mHints) {
                            PhysicalResource candidate = new PhysicalResource(segment, hint.Resource);

                            if ((hint.PxiType == resourceType) &&
                                (hint.ProducerID == producer.Model) &&
                                (hint.ConsumerID == consumer.Model) &&
                                (!IsResourceUsed(candidate))) {
                                resource = hint.Resource;
                            }
                        }//next hint

                        //apply hint for the specific modules provided
                        foreach (ResourceHint hint in mHints) {
                            PhysicalResource candidate = new PhysicalResource(segment, hint.Resource);

                            if ((hint.PxiType == resourceType) &&
                                (hint.ProducerID == producer.PxiResourceID) &&
                                (hint.ConsumerID == consumer.PxiResourceID) &&
                                (!IsResourceUsed(candidate))) {
                                resource = hint.Resource;
                            }
                        }//next hint

                    } else {
                        PhysicalResource candidate = new PhysicalResource(segment, resource);
                        //determine if the physical resource is available. If not, we will throw an exception.  
                        //We use the resource to consumer mapping to determine physical resource availability.  
                        //The resource to producer mapping has an issue:  self connected resources are both a consumer 
                        //and a producer resulting in an error for self connected resources.
                        if (IsResourceUsed(candidate)) {

                            throw new PxiResourceException(string.Format("The PXI resource {0}:{1} is already used", resourceType.GetAttribute(), resource.GetAttribute()));
                        }

                    }

                    //mark consumer and producer as allocated to their respective lists
                    RegisterProducer(producer, resource);
                    RegisterConsumer(consumer, resource);

                    return resource;
                }//end lock
            }//end lock
        }

        /// <summary>
        /// Only the consumer is notified and the broker's tables are not updated, because the
        /// producer sits outside the broker. For that reason the resource must be stated
        /// explicitly.
        /// </summary>
        public void ConnectUnbrokeredResource(PxiUniqueIdentifier consumer, PxiResourceTypes resourceType, PxiResources requestedResource, Object tag) {
            if (requestedResource == PxiResources.AUTO_ASSIGNED) {
                throw new PxiResourceException("Connecting to an unbrokered resource can not be auto-assigned.");
            }

            if (requestedResource == PxiResources.NONE) {
                throw new PxiResourceException("Connecting to an unbrokered resource requires a specified resource.");
            }

            lock (mSubscribers) {
                foreach (IPxiResourceChangedSubscriber pxiModule in mSubscribers) {
                    if (pxiModule.PxiResourceID == consumer.PxiResourceID) {
                        pxiModule.OnPxiResourceChanged(new PxiResourceChangedEventArgs(PxiResourceChangedEventTypes.ConnectConsumer, resourceType, requestedResource, tag));
                    }
                }
            }//end lock
        }

        /// <summary>
        /// Connects a producer to a consumer through a trigger resource.  An existing connection with the same tag is disconnected first.
        /// The requested resource is either a specific resource or auto-assigned; on return it holds the resource that was actually assigned.
        /// </summary>
        public void ConnectBrokeredResource(PxiUniqueIdentifier producer, PxiUniqueIdentifier consumer, PxiResourceTypes resourceType, ref PxiResources requestedResource, Object tag) {

            //disconnect the triggers if the already exist
            ResourceConnectedModules module;

            // Connections are keyed by tag.ToString(), so tags whose strings match are treated as
            // the same connection. A null tag throws here.
            if (mConnections.TryGetValue(tag.ToString(), out module)) {
                // The stored producer and consumer are unregistered against the old resource, so
                // the earlier registration is released even if the modules differ.
                DisconnectBrokeredResource(module.Producer, module.Consumer, resourceType, module.Resource, tag);
            }

            //assert the resource if we are free to connect.  Otherwise exceptions are thrown.
            PxiResources resource = AssignResource(producer, consumer, resourceType, requestedResource);
            // The ref parameter is written back only after assignment succeeds; if AssignResource
            // throws, the caller's value is left unchanged.
            requestedResource = resource;

            //fire the producer event
            lock (mSubscribers) {
                foreach (IPxiResourceChangedSubscriber subscriber in mSubscribers) {
                    if (subscriber.PxiResourceID == producer.PxiResourceID) {
                        subscriber.OnPxiResourceChanged(new PxiResourceChangedEventArgs(PxiResourceChangedEventTypes.ConnectProducer, resourceType, resource, tag));
                    }

                    // This is not an else branch, so a module that is both producer and consumer
                    // receives both events.
                    if (subscriber.PxiResourceID == consumer.PxiResourceID) {
                        subscriber.OnPxiResourceChanged(new PxiResourceChangedEventArgs(PxiResourceChangedEventTypes.ConnectConsumer, resourceType, resource, tag));
                    }
                }
            }//end lock

            //cache the trigger that is forming a connection if the connection has been established
            mConnections.Add(tag.ToString(), new ResourceConnectedModules(producer, consumer, resource));

        }//connect PXI brokered resource module

        /// <summary>
        /// Tables are released before subscribers are notified, so handlers already see the
        /// resource as free.
        /// </summary>
        public void DisconnectBrokeredResource(PxiUniqueIdentifier producer, PxiUniqueIdentifier consumer, PxiResourceTypes resourceType, PxiResources resource, Object tag) {

            UnregisterProducer(producer, resource);
            UnregisterConsumer(consumer, resource);

            //fire the producer event
            lock (mSubscribers) {
                foreach (IPxiResourceChangedSubscriber subscriber in mSubscribers) {
                    if (subscriber.PxiResourceID == producer.PxiResourceID) {
                        subscriber.OnPxiResourceChanged(new PxiResourceChangedEventArgs(PxiResourceChangedEventTypes.DisconnectProducer, resourceType, resource, tag));
                    }

                    if (subscriber.PxiResourceID == consumer.PxiResourceID) {
                        subscriber.OnPxiResourceChanged(new PxiResourceChangedEventArgs(PxiResourceChangedEventTypes.DisconnectConsumer, resourceType, resource, tag));
                    }
                }
            }//end lock


            //removing logged connections
            if (mConnections.ContainsKey(tag.ToString())) {
                mConnections.Remove(tag.ToString());
            }
        }

        //retrieves the segment information for a specific physical resource
        private PxiBusSegments GetSegment(int slot) {
            // The first segment whose range serves the slot wins, so overlaps resolve in list
            // order. After BusSegmentation("clear"), every lookup throws until segments are
            // defined again.
            foreach (BusSegmentation segment in mSegmentations) {
                if (segment.Serves(slot)) {
                    return segment.Segment;
                }
            }//next segmentation

            throw new ApplicationException(string.Format("Unable to find a PXI Bus Segment for slot {0}", slot));
        }

        #region segmentation API

        /// <summary>
        /// Slots are valid from 1 to 254. A later segment overwrites earlier ones in the slot
        /// table, and then every segment's range is recomputed from that table.
        /// </summary>
        public void BusSegment(PxiBusSegments segment, int startSlot, int endSlot) {
            //validate the segment slots 
            if (startSlot < 1 || startSlot > 254 ||
                endSlot < 1 || endSlot > 254) {
                throw new PxiResourceException("The slots can be from 0x1 to 0xfe.  One of the slot indexes is out of range.");
            }

            foreach (BusSegmentation currentSegment in mSegmentations) {
                if (currentSegment.Segment == segment) {
                    throw new PxiResourceException(string.Format("The segment {0} is already defined.", segment.GetAttribute()));
                }
            }

            //add the segment to the collection
            mSegmentations.Add(new BusSegmentation(segment, startSlot, endSlot));

            /* verify the collection of segment LUT */
            PxiBusSegments[] lut = new PxiBusSegments[255];

            //record the LUT -- register each segment requested to the precise slot
            foreach (BusSegmentation busSegment in mSegmentations) {
                for (int i = busSegment.StartSlot; i <= busSegment.EndSlot; i++) {
                    lut[i] = busSegment.Segment;
                }
            }//next busSegment

            //condense the segment to a range of slots
            foreach (BusSegmentation busSegment in mSegmentations) {
                bool isStartIndexDefined = false;

                // The scan breaks at the first slot not owned by this segment. Only a segment
                // whose slots start at 1 gets its range rewritten; every other segment keeps its
                // stored range. For example, with SEGMENT1 at 1-254 and a new SEGMENT2 at 7-12,
                // SEGMENT1 shrinks to 1-6, and SEGMENT2 keeps 7-12 because slot 1 is not its own.
                for (int i = 1; i < 255; i++) {
                    if (lut[i] != busSegment.Segment) { break; }

                    if (!isStartIndexDefined) {
                        busSegment.StartSlot = i;
                        isStartIndexDefined = true;
                    } else {
                        busSegment.EndSlot = i;
                    }
                }//next index
            }//next busSegment
        }

        /// <summary>
        /// Accepts "clear", "reset", or a supported chassis model; any other value throws. The
        /// broker's consumer tables are seeded for SEGMENT1, SEGMENT2 and SEGMENT3.
        /// </summary>
        public void BusSegmentation(string chassisModel) {
            switch (chassisModel) {
                case "clear":
                    mSegmentations.Clear();
                    break;

                case "reset":
                    mSegmentations.Clear();
                    mSegmentations.Add(new BusSegmentation(PxiBusSegments.SEGMENT1, 1, 254));
                    break;

                case ("M9018A"):
                    mSegmentations.Clear();
                    mSegmentations.Add(new BusSegmentation(PxiBusSegments.SEGMENT1, 1, 6));
                    mSegmentations.Add(new BusSegmentation(PxiBusSegments.SEGMENT2, 7, 12));
                    mSegmentations.Add(new BusSegmentation(PxiBusSegments.SEGMENT3, 13, 18));
                    break;

                default:
                    throw new PxiResourceException(string.Format("The model {0} is not directly supported, segments must be manually defined.", chassisModel));
            }

        }

        #endregion

    }//end PXI resource broker

    #region Event Argument Structure

    public class PxiResourceChangedEventArgs : EventArgs {
        public PxiResourceChangedEventArgs(PxiResourceChangedEventTypes change, PxiResourceTypes type, PxiResources resource, Object tag) {
            this.ChangedEvent = change;
            this.Tag = tag;
            this.Type = type;
            this.Resource = resource;
        }

        public PxiResources Resource { get; private set; }
        public PxiResourceTypes Type { get; private set; }
        public Object Tag { get; private set; }
        public PxiResourceChangedEventTypes ChangedEvent { get; private set; }
    }

    #endregion
    #endregion
}
