/*
 * Adds to the register driver contract what a recording driver offers: master and record flags, a
 * settable recording buffer, wait, peer forwarding and synchronize calls, and sending a buffer
 * with a timeout.
 */
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Recording
{
    public interface IRecordingDriver : IRegDriver
    {
        bool IsMaster { get; }
        bool Record { get; }

        IRecordingBuffer RecordingBuffer
        {
            get;
            set;
        }

        void EnablePeerForwarding( );
        void DisablePeerForwarding( );
        void Wait( double Delay );
        void WaitForEvent( ICoreWaitObject WaitForEventObject, int Timeout );
        void WaitForRead( int Offset, int AnyMask, int MatchMask, int MatchValue );
        void Synchronize();
        void SendControlBuffer( IRecordingBuffer Buffer, int Timeout );
    }
}
