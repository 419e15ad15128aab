/*
 * Prepares and starts a peer-to-peer transfer with explicit memory control. Prepare picks a memory
 * block by the name in the arguments, or the master or slave default when no name is given. It
 * configures that block for reading when this port produces and for writing when it consumes, then
 * stores the session ID, address space and address in the arguments' Results. For a
 * MemoryBlockWindow, the address is the window base plus the offset the window reports, and
 * NumBytes is clamped to what remains of the window. StartAsync times the base class's start call
 * and reports the elapsed seconds to an optional service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Keysight.ModularInstruments.Core.Instruments;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.PeerToPeer;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Memory;

namespace Keysight.ModularInstruments.Core.PeerToPeer
{
    /// <summary>
    /// Provides a PeerToPeer interface with explicit memory control.
    /// </summary>
    public class SimplePeerToPeerPort : AbstractPeerToPeerPort
    {

        /// <summary>
        /// Default MemoryBlock for PeerToPeer Master calls.
        /// </summary>
        public IMemoryBlock DefaultMasterMemoryBlock { get; set; }

        /// <summary>
        /// Default MemoryBlock for PeerToPeer Slave calls.
        /// </summary>
        public IMemoryBlock DefaultSlaveMemoryBlock { get; set; }

        /// <summary>
        /// Constructor with consumer and producer DMA channel selection.
        /// </summary>
        public SimplePeerToPeerPort(Keysight.ModularInstruments.Common.IO.ISession session, short space, ulong offset,  int portId, int bitWidth, int consumerDmaChannel, int producerDmaChannel, IEnumerable<IMemoryBlock> memories) :
            base(session, space, offset, portId, bitWidth)
        {
            mConsumerDmaChannel = consumerDmaChannel;
            mProducerDmaChannel = producerDmaChannel;

            mMemories = memories;
        }

        /// <summary>
        /// Constructor with default DMA channel.
        /// </summary>
        public SimplePeerToPeerPort(Keysight.ModularInstruments.Common.IO.ISession session, short space, ulong offset, int portId, IEnumerable<IMemoryBlock> memories) :
            base(session, space, offset, portId)
        {
            mMemories = memories;
        }

        /// <summary>
        /// A value of -1 means no channel was chosen. The constructor without DMA channels leaves
        /// both fields at -1, so Prepare keeps the session's current DmaChannel.
        /// </summary>
        readonly int mConsumerDmaChannel = -1;
        readonly int mProducerDmaChannel = -1;

        readonly IEnumerable<IMemoryBlock> mMemories;
        readonly Stopwatch mTimer = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Instrument Service to report values to.
        /// If not specified, no reporting will be done.
        /// </summary>
        public IInstrumentService Service { get; set; }

        /// <summary>
        /// Prepare for a PeerToPeer operation.
        /// </summary>
        public override void Prepare(IPeerToPeerArgs args)
        {
            var myArgs = args as SimplePeerToPeerArgs;

            // Any argument object that is not a SimplePeerToPeerArgs, including null, is rejected
            // here.
            if(myArgs == null)
                throw new Keysight.ModularInstruments.Core.Utility.InvalidParameterException("Missing arguments for Prepare()");

            //find the right memory
            IMemoryBlock memory = null;

            // A null or empty name selects the default block for this port's role. If that default
            // was never set, the memory stays null and reaches the not-found exception below.
            if(string.IsNullOrEmpty(myArgs.Memory))
            {
                //if mem not specified, use defaults
                if(IsMaster)
                    memory = DefaultMasterMemoryBlock;
                else
                    memory = DefaultSlaveMemoryBlock;
            }
            else
            {
                if (mMemories != null)
                {
                    string memToFind = myArgs.Memory;

                    foreach (var mem in mMemories)
                    {
                        // Names match case-insensitively using the invariant culture. The first
                        // match in enumeration order wins, so among duplicate names the earliest
                        // one is used.
                        if (memToFind.Equals(mem.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            memory = mem;
                            break;
                        }
                    }
                }
            }

            // The memory is null here when no name matched, when mMemories is null, or when the
            // chosen default is unset. The message then shows the requested name, which may be
            // empty.
            if (memory == null)
            {
                //not found
                throw new InvalidParameterException(String.Format("'{0}' is not a valid memory option for Prepare()", myArgs.Memory));
            }

            var memWnd = memory as MemoryBlockWindow;

            if (memWnd == null)
            {
                //block memory, configure, then return values
                if (IsProducer)
                    memory.ConfigureReadOperation(myArgs.Address);
                else
                    memory.ConfigureWriteOperation(myArgs.Address);

                // A plain block reports the Dram address space at address 0. The session ID falls
                // back to 0 when there is no peer-to-peer session.
                myArgs.Results = new object[] { mPeerToPeerSession == null ? 0 : mPeerToPeerSession.SessionID, 
                                              AddressSpace.Dram, 0 };
            }
            else
            {
                //memory window
                int windowOffset;
                
                if (IsProducer)
                    memWnd.ConfigureReadOperation(myArgs.Address, out windowOffset);
                else
                    memWnd.ConfigureWriteOperation(myArgs.Address, out windowOffset);

                myArgs.Results = new object[] { memWnd.Session.SessionID, 
                                              memWnd.AddressSpace, 
                                              memWnd.WindowAddress + windowOffset
                                          };
                // For example, with WindowSize 4096 and windowOffset 1000, a NumBytes of 5000
                // becomes 3096, while a request of 3000 is left unchanged.
                if (args.NumBytes > memWnd.WindowSize - windowOffset)
                    args.NumBytes = memWnd.WindowSize - windowOffset;
            }

            // Only a master port with a session configures DMA. On a slave port, or when there is
            // no session, the DMA settings are left as they were.
            if (IsMaster && mPeerToPeerSession != null)
            {
                if(IsProducer && mProducerDmaChannel != -1)
                    mPeerToPeerSession.DmaChannel = mProducerDmaChannel;

                if(!IsProducer && mConsumerDmaChannel != -1)
                    mPeerToPeerSession.DmaChannel = mConsumerDmaChannel;

                mPeerToPeerSession.DmaEnabled = true;
                mPeerToPeerSession.DmaWriteThreshold = 0;
                mPeerToPeerSession.DmaReadThreshold = 0;
            }
        }

        /// <summary>
        /// Creates an argument object for this port.
        /// </summary>
        /// <returns></returns>
        public override IPeerToPeerArgs CreateArgs()
        {
            var args = new SimplePeerToPeerArgs();
            return args;
        }

        /// <summary>
        /// Start PeerToPeer transfer.
        /// </summary>
        public override void StartAsync(int peerVisaSessionId, short peerSpace, ulong peerOffset, long length, out int jobId)
        {
            // Restart clears the stopwatch and starts it, so Elapsed covers only the base
            // StartAsync call.
            mTimer.Restart();

            base.StartAsync(peerVisaSessionId, peerSpace, peerOffset, length, out jobId);
            mTimer.Stop();

            // Without a Service the duration is still measured but not reported. When a Service is
            // present, it receives the total seconds formatted as a string.
            if (Service != null)
                Service.SetValue("PeerToPeerStartDuration", String.Format("{0}", mTimer.Elapsed.TotalSeconds));
        }
    }
}
