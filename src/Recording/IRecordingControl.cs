using Keysight.ModularInstruments.Core.Events;

namespace Keysight.ModularInstruments.Core.Recording
{
    /// <summary>
    /// Inteface implemented in base class to allow users to record
    /// register write commands
    /// </summary>
    public interface IRecordingControl
    {
        /// <summary>
        /// Record flag
        /// </summary>
        bool Record { get; set; }

        /// <summary>
        /// Clear recording buffer
        /// </summary>
        void Clear( );

        /// <summary>
        /// Access to recording buffer
        /// </summary>
        IRecordingBuffer Buffer { get; }

        /// <summary>
        /// Returns a copy of recording buffer
        /// </summary>
        /// <returns></returns>
        IRecordingBuffer Copy( );

        /// <summary>
        /// Saves recording buffer to a file
        /// </summary>
        /// <param name="WriteStream">Stream</param>
        void Save( System.IO.Stream WriteStream );

        /// <summary>
        /// Loads a saved recording buffer from a file
        /// </summary>
        /// <param name="ReadStream">Stream</param>
        void Load( System.IO.Stream ReadStream );

        /// <summary>
        /// Starts streaming the recorded commands
        /// </summary>
        /// <param name="Timeout"></param>
        void Start( int Timeout );

        /// <summary>
        /// Starts streaming the recorded commands a number of iterations
        /// </summary>
        /// <param name="Iterations">Number of iterations</param>
        /// <param name="Timeout"></param>
        void Start( int Iterations, int Timeout );

        /// <summary>
        /// Starts the streaming with custom RecordingBuffer
        /// </summary>
        /// <param name="Buffer">RecordingBuffer</param>
        /// <param name="Iterations">Number of iterations</param>
        /// <param name="Timeout"></param>
        void Start( IRecordingBuffer Buffer, int Iterations, int Timeout );

        /// <summary>
        /// Wait until record is started
        /// </summary>
        /// <param name="TimeoutMillisecs">Wait timeout</param>
        RecordingStatus WaitUntilStarted( int TimeoutMillisecs, int ExpectedStatusValue );

        /// <summary>
        /// Wait or check if recording has finished the number of iterations
        /// </summary>
        /// <param name="Timeout">Wait timeout</param>
        /// <param name="CurrentIteration">Number of iterations finished</param>
        /// <param name="CurrentStatus">Current status setting</param>
        RecordingStatus WaitUntilFinished( int Timeout, out int CurrentIteration, out int CurrentStatus );

        /// <summary>
        /// Aborts recording
        /// </summary>
        void Abort( );

        /// <summary>
        /// Adds "WaitForEvent" to command buffer
        /// </summary>
        /// <param name="WaitForEventObject">Event</param>
        /// <param name="Timeout">Event timeout</param>
        void WaitForEvent( ICoreWaitObject WaitForEventObject, int Timeout );

        /// <summary>
        /// Adds "Wait" to command buffer
        /// </summary>
        /// <param name="Delay">Delay(s)</param>
        void Wait( double Delay );

        /// <summary>
        /// Unlike Wait and WaitForEvent, this names the Driver whose register at Offset is read,
        /// because one control can record through several drivers. IRecordingDriver.WaitForRead
        /// takes the same offset, masks and match value but no driver, since it is the driver. No
        /// timeout is given here.
        /// </summary>
        void WaitForRead( 
            IRecordingDriver Driver, 
            int Offset, 
            int AnyMask, 
            int MatchMask, 
            int MatchValue);

        /// <summary>
        /// Reset the pending count functionality for all feldspar channels 
        /// </summary>
        void Synchronize();
        
        /// <summary>
        /// Record the current step
        /// </summary>
        /// <param name="step">Current step</param>
        void RecordCurrentStep( int step );

        /// <summary>
        /// Read iteration
        /// </summary>
        int ReadCurrentStep { get; }
    }
}
