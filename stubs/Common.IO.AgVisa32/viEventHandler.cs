// Stand-in for the VISA event handler delegate of the Common.IO VISA binding (outside assembly, not available here).
namespace Keysight.ModularInstruments.Common.IO.AgVisa32
{
    /// <summary>
    /// Called by a session when an enabled event occurs; returns a VISA status.
    /// </summary>
    public delegate int viEventHandler(int vi, int eventType, int context, int userHandle);
}
