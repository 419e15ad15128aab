namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Settings that are applied to hardware together.
    /// </summary>
    public interface ICoreSettings
    {
        /// <summary>True when a property change waits to be applied.</summary>
        bool AnyPropertyChangePending { get; }

        /// <summary>Applies the settings; forceApply applies unchanged ones too.</summary>
        void Apply(bool forceApply);
    }
}
