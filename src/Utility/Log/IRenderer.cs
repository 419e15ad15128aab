namespace Keysight.ModularInstruments.Core.Utility.Log
{
    /// <summary>
    /// Turns the message object of a logging event (a register, buffer, bit field, ...) into text.
    /// </summary>
    public interface IRenderer
    {
        /// <summary>
        /// Renders the message.
        /// </summary>
        string Render(object message);

        /// <summary>
        /// Renders the message together with the event's tag.
        /// </summary>
        string Render(object message, object tag);
    }
}
