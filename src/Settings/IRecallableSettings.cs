using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// Settings that can be saved to a momento, checked against one and recalled from one.
    /// </summary>
    public interface IRecallableSettings
    {
        /// <summary>
        /// Saves the current settings into a new momento.
        /// </summary>
        /// <param name="momento">The momento holding the saved settings.</param>
        void SaveState(out ISettingsMomento momento);

        /// <summary>
        /// Compares the current settings with a reference momento and adds an error for each
        /// setting that is not allowed to differ in the given context.
        /// </summary>
        /// <param name="referenceMomento">The momento to compare against.</param>
        /// <param name="context">The context the check is made in.</param>
        /// <param name="errors">Collection the found errors are added to.</param>
        void CheckState(ISettingsMomento referenceMomento, Context context, ICollection<COMException> errors);

        /// <summary>
        /// Restores the settings saved in a momento.
        /// </summary>
        /// <param name="momento">The momento to restore from.</param>
        void RecallState(ISettingsMomento momento);
    }
}
