namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// Arguments of a settings-changed notification: which setting changed and its new value.
    /// </summary>
    public interface ICoreSettingsEventArgs
    {
        /// <summary>
        /// Gets the id of the setting that changed, matching the ChangeEventId of its metadata.
        /// </summary>
        object ChangeEventId { get; }

        /// <summary>
        /// Gets the new value of the setting.
        /// </summary>
        object NewValue { get; }
    }
}
