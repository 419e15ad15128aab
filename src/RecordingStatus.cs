namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// State of a register recording control (IRecordingControl), and the outcome of its waits.
    /// </summary>
    public enum RecordingStatus
    {
        /// <summary>Neither recording nor playing.</summary>
        NotRecording,

        /// <summary>Register writes are being recorded.</summary>
        Recording,

        /// <summary>A recording is being played.</summary>
        Playing,

        /// <summary>Playback finished all its iterations.</summary>
        Done,

        /// <summary>Playback was aborted.</summary>
        Abort,

        /// <summary>Playback failed.</summary>
        Error,

        /// <summary>A wait ended before playback started or finished.</summary>
        Timeout
    }
}
