using System;

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// effectively a KeyValuePair with the ability to implement the ICoreSettingsEventArgs interface outside of this project and casting to the interface inside this project
    /// </summary>
    public class SettingsEventArgs : EventArgs, ICoreSettingsEventArgs
    {
        /// <summary>
        /// settingId is meant to match the ChangeEventId of the setting's metadata, identifying
        /// which setting changed.
        /// </summary>
        public SettingsEventArgs(object settingId, object newValue)
        {
            this.ChangeEventId = settingId;
            this.NewValue = newValue;
        }

        public object ChangeEventId { get; private set; }

        public object NewValue { get; private set; }
    }
}
