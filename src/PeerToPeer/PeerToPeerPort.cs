using System;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.PeerToPeer;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.PeerToPeer
{
    //*****************************************************************************

    #region Abstract Peer-to-Peer Port Definition
    /// <summary>
    /// A peer-to-peer port is an abstraction of the VISA peer-to-peer framework.  A peer-to-peer port is sub-classes to 
    /// be an initiator, or producer, and a port can be a specialized data or stream port.
    /// </summary>
    public abstract class AbstractPeerToPeerPort : IPeerToPeerPort
    {
        /// <summary>
        /// This constant defines what users can assume in regards to the ID of the job.  This ID is used with the 
        /// VISA peer-to-peer library to apply specific abort commands to a transfer connection.
        /// </summary>
        private const Int32 INVALID_JOB_ID = -1;

        /// <summary>
        /// The event type signalled when a peer-to-peer job is done.
        /// </summary>
        private const Int32 VI_EVENT_PXI_PTP_JOB_DONE = 1073684489;

        /// <summary>
        /// Selects the local side when terminating a peer-to-peer transfer.
        /// </summary>
        private const Int16 VI_PXI_PTP_LOCAL = 0;

        /// <summary>
        /// The status returned when terminating a transfer that is not supported.
        /// </summary>
        private const Int32 VI_ERROR_NSUP_OPER = -1073807332;

        /// <summary>
        /// The instrument session associated with this peer-to-peer port.
        /// </summary>
        protected readonly ISession mPeerToPeerSession;

        /// <summary>
        /// Identifies the virtual address space of the remote port object.
        /// </summary>
        protected readonly Int16 mSpace;

        /// <summary>
        /// Identifies the port register offset for the given port.  This offset is instance dependent -- that is, dependent upon what
        /// port ID from the <see cref="PortID"/> property describes.
        /// </summary>
        protected UInt64 mOffset;

        /// <summary>
        /// This implementation is based upon the fact that asynchronous IO can only be handled externally.  The wrapper must be responsible for the wait
        /// to instrument method, conveniently returning a flag to specify when IO has completed.
        /// </summary>
        private Boolean mIsAsyncIORunning;

        /// <summary>
        /// The parameters associated with the peer-to-peer transfer.
        /// </summary>
        public abstract void Prepare(IPeerToPeerArgs args);

        /// <summary>
        /// Factory implementation provided to wrapping driver implementations so that they can allocate the 
        /// configuration arguments necessary for the PtoP transfer.
        /// </summary>
        /// <returns></returns>
        public abstract IPeerToPeerArgs CreateArgs();

        /// <summary>
        /// The VISA session associated with the peer-to-peer session.
        /// </summary>
        /// <param name="session">This parameter is optional.</param>
        /// <param name="space">Describes which space the port register addresses are mapped to.</param>
        /// <param name="offset">The register address associated with port -- this value is adjusted in regard to the right bit shift of the ID.</param>
        /// <param name="portId"></param>
        protected AbstractPeerToPeerPort(ISession session, Int16 space, UInt64 offset, Int32 portId) {
            mSpace = space;
            mOffset = offset;
            mPeerToPeerSession = session;
            PortID = portId;
            JobID = INVALID_JOB_ID;

            // The default bit width is 128 when none is given.
            BitWidth = 128;
        }

        /// <summary>
        /// The VISA session associated with the peer-to-peer session.
        /// </summary>
        /// <param name="session">This parameter is optional.</param>
        /// <param name="space">Describes which space the port register addresses are mapped to.</param>
        /// <param name="offset">The register address associated with port -- this value is adjusted in regard to the right bit shift of the ID.</param>
        /// <param name="portId"></param>
        /// <param name="bitWidth"></param>
        protected AbstractPeerToPeerPort(ISession session, Int16 space, UInt64 offset, Int32 portId, Int32 bitWidth) {
            mSpace = space;
            mOffset = offset;
            mPeerToPeerSession = session;
            PortID = portId;
            JobID = INVALID_JOB_ID;

            BitWidth = bitWidth;
        }

        /// <inheritdoc/>
        public Int32 PortID {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public Int32 BitWidth {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual PeerToPeerPortRoleEnum Role {
            get;
            set;
        }

        /// <inheritdoc/>
        public virtual Boolean IsMaster {
            get {
                return (Role == PeerToPeerPortRoleEnum.DataReceiverMaster ||
                    Role == PeerToPeerPortRoleEnum.DataTransmitterMaster ||
                    Role == PeerToPeerPortRoleEnum.StreamReceiverMaster ||
                    Role == PeerToPeerPortRoleEnum.StreamTransmitterMaster);
            }
        }
        
        /// <inheritdoc/>
        public virtual Boolean IsProducer
        {
            get
            {
                return (Role == PeerToPeerPortRoleEnum.DataTransmitterMaster ||
                    Role == PeerToPeerPortRoleEnum.DataTransmitterSlave ||
                    Role == PeerToPeerPortRoleEnum.StreamTransmitterMaster ||
                    Role == PeerToPeerPortRoleEnum.StreamTransmitterSlave);
            }
        }

        /// <inheritdoc/>
        public Int32 VisaSessionID {
            get { if (mPeerToPeerSession != null) { return mPeerToPeerSession.SessionID; } return 0; }
        }

        /// <inheritdoc/>
        public Int32 JobID {
            get;
            private set;
        }

        /// <inheritdoc/>
        public virtual Boolean IsFifo {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public virtual void StartAsync(Int32 peerVisaSessionId, Int16 peerSpace, UInt64 peerOffset, Int64 length, out Int32 jobId) {
            // jobId stays 0 when there is no session, and JobID is then set to 0 rather than the
            // invalid value -1.
            jobId = 0;

            if (!IsMaster) {
                throw new InvalidParameterException("StartAsync must be called on a master port.");
            }


            //STEP: Initialize the master and slave arguments so that we can call out to VISA properly
            Int32 masterVisaSessionId;
            Int32 slaveVisaSessionId;
            Int16 masterSpace;
            Int16 slaveSpace;
            UInt64 masterOffset;
            UInt64 slaveOffset;

            /*
             * If this peer port is a producer (i.e. transmitter), then we use the virtual offset resources
             * to initialize the port. These offsets are the ports that are packed together into a given
             * FPGA.
             * 
             * Note that we compare equality against the role of the remote port.  If the remote port is the 
             * transmitter, then this local port instance is the receiver instance, and we assert the proper port 
             * IDs.
             */
            if (IsProducer) {
                masterVisaSessionId = VisaSessionID;
                masterSpace = mSpace;
                masterOffset = mOffset;

                slaveVisaSessionId = peerVisaSessionId;
                slaveSpace = peerSpace;
                slaveOffset = peerOffset;
            } else {
                masterVisaSessionId = peerVisaSessionId;
                masterSpace = peerSpace;
                masterOffset = peerOffset;

                slaveVisaSessionId = VisaSessionID;
                slaveSpace = mSpace;
                slaveOffset = mOffset;
            }

            //enable the peer tansfer stuff
            if (mPeerToPeerSession != null) {
                //enable the job done event for the transfer
                Int32 retval = mPeerToPeerSession.EnableEventPeerTransfer(VisaSessionID, VI_EVENT_PXI_PTP_JOB_DONE, 1, 0);
                if (retval < 0) {
                    throw new VisaException(retval);
                }

                //set the status flag to indicate we are running async jobs, it is cleared by our monitoring on the next wait.
                mIsAsyncIORunning = true;

                //start the asynchronous transfer
                retval = mPeerToPeerSession.StartPeerTransferAsync(VisaSessionID, masterVisaSessionId, masterSpace, masterOffset, slaveVisaSessionId, slaveSpace, slaveOffset, length, out jobId);
                ProcessVisaError(retval);
            }

            JobID = jobId;
        }


        //waits for the transfer to complete.  The trigger id is the peer to peer transfer trigger source.  
        //JobID is obtained when calling StartAsync()
        /// <inheritdoc/>
        public virtual Boolean Wait(Int32 timeoutMs) {
            //if our visa session is not null and we are running jobs
            if (mPeerToPeerSession != null) {
                // With no session, or no running job, this returns at once and reports whether a
                // job is still running.
                if (mIsAsyncIORunning) {
                    //wait for the jobs to complete, we will check for event criteria of job done, but if we receive some other error, then we fail on
                    //the wait operation
                    Int32 userHandle = 0;
                    Int32 jobStatus;
                    Int32 retval = mPeerToPeerSession.WaitOnEventPeerTransfer(VisaSessionID, VI_EVENT_PXI_PTP_JOB_DONE, timeoutMs, ref userHandle, out jobStatus);

                    //ensure our wait didn't return some other code than an event state
                    if (retval >= 0) {
                        //if our event type was a job done, then we can disable async operations
                        if (userHandle == VI_EVENT_PXI_PTP_JOB_DONE) {
                            mIsAsyncIORunning = false;
                        }

                        //ok, so our wait condition worked, but the result of that wait condition, that is the job status, must be 
                        //checked by us to determine if any assumptions we have made about the state of the transfer are 
                        //still valid.
                        if (jobStatus < 0) {
                            ProcessVisaError(jobStatus);
                        }
                    } else {
                        //our wait condition broke -- exit with that error condition
                        ProcessVisaError(retval);
                    }
                }
            }

            //success when we are no longer asynchronously processing data.
            return (!mIsAsyncIORunning);
        }

        /// <inheritdoc/>
        public virtual void Stop() {
            //terminate the current job
            if (mPeerToPeerSession != null && IsMaster) {
                Int32 retval = mPeerToPeerSession.TerminatePeerTransfer(VisaSessionID, VI_PXI_PTP_LOCAL, JobID);
                
                // Terminating when no job is running may report that the operation is not
                // supported; that status is treated as success.
                if (!mIsAsyncIORunning && retval == VI_ERROR_NSUP_OPER) {
                    retval = 0;
                }

                ProcessVisaError(retval);
                // Not reached if the terminate call throws, so the running flag stays set after a
                // failed stop.
                mIsAsyncIORunning = false;
            }
        }

        /// <inheritdoc/>
        public virtual UInt64 Offset
        {
            get { return mOffset; }
            set { mOffset = value; }
        }

        /// <summary>
        /// Investigates the visa error return value and throws a new exception in the case the error is less than zero.
        /// <para />
        /// The code does not perform error interpretation efforts, so the simple code and descriptor are just returned.
        /// </summary>
        /// <param name="error"></param>
        private void ProcessVisaError(Int32 error) {
            // Only negative statuses are errors; positive VISA warning codes pass through. With no
            // session nothing is thrown.
            if (mPeerToPeerSession != null && error < 0) {
                throw new Exception(String.Format("Error Code =0x{0:X} Error Description = {1}", error, mPeerToPeerSession.LastPeerTansferErrorDescription(VisaSessionID)));
            }
        }
    }
    #endregion

    //*****************************************************************************

    #region Simple Peer-to-Peer Argument Definition

    /// <summary>
    /// This implementation of ISimplePeerToPeerArgs extends the base interface for a consistent use of the peer-to-peer framework. It also provides 
    /// a simple default implementation of IPeerToPeerArgs that might just serve its purpose in most cases.
    /// </summary>
    public class SimplePeerToPeerArgs: ISimplePeerToPeerArgs
    {

        /// <summary>
        /// Default constructor initializes a simple args object to have no initial state to base initialization upon.
        /// </summary>
        public SimplePeerToPeerArgs() {
            DataFormat = PeerToPeerDataFormatEnum.FormatRaw;
        }

        /// <inheritdoc/>
        public Int64 NumBytes { get; set; }

        /// <inheritdoc/>
        public PeerToPeerDataFormatEnum DataFormat { get; set; }

        /// <inheritdoc/>
        public Object Arguments { get { return String.Format("{0},{1}", Memory, Address); } }

        /// <inheritdoc/>
        public String Memory { get; set; }

        /// <inheritdoc/>
        public Int64 Address { get; set; }

        /// <inheritdoc/>
        public Object[] Results { get; set; }

    }
    #endregion

}
