namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// A set of registers that share one dirty flag: a register put in the set reports the set's
    /// NeedApply, and marking any member dirty or clean marks the whole set.
    /// </summary>
    public class RegSet
    {
        /// <summary>
        /// True when the set has changes not yet written to hardware.
        /// </summary>
        public bool NeedApply { get; set; }
    }
}
