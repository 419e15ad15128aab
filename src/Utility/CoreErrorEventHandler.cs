namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// The delegate definition for the error event handler.
    /// </summary>
    /// <param name="Sender">The object that fired the event.</param>
    /// <param name="Args">The error event arguments.</param>
    public delegate void CoreErrorEventHandler( object Sender, IErrorEventArgs Args );
}
