namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// Reports whether the legacy v2 runtime activation policy (mixed-mode assemblies built for the
    /// .NET Framework 2.0 runtime loading into a later CLR) is in force.
    /// </summary>
    public static class RuntimePolicyHelper
    {
        /// <summary>
        /// Always false here: that policy belongs to the .NET Framework CLR hosting interfaces, which
        /// this runtime does not have, so it can never be enabled and the instrument factory logs its
        /// warning when the option asks for it.
        /// </summary>
        public static bool LegacyV2RuntimeEnabledSuccessfully
        {
            get { return false; }
        }
    }
}
