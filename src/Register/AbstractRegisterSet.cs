using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Base of a set of registers with one dirty bit for the whole set.
    /// </summary>
    public abstract class AbstractRegisterSet : IRegisterSet
    {
        private readonly IDirtyBit mGroupDirtyBit = new DirtyBit();
        private IRegister[] mRegisters;

        /// <summary>
        /// Registers of the set; setting them gives each register the set's dirty bit.
        /// </summary>
        public IRegister[] Registers
        {
            get { return this.mRegisters; }
            set
            {
                this.mRegisters = value;
                foreach (IRegister reg in value)
                {
                    if (reg != null)
                        reg.GroupDirtyBit = this.mGroupDirtyBit;
                }
            }
        }

        /// <summary>
        /// One flag for the whole set, set when any of its registers changes.
        /// </summary>
        public IDirtyBit GroupDirtyBit { get { return this.mGroupDirtyBit; } }

        /// <summary>
        /// Writes the values the registers hold to hardware (forced apply of every register).
        /// </summary>
        public virtual void SetInitialValues()
        {
            foreach (IRegister reg in this.mRegisters)
            {
                if (reg != null)
                    reg.Apply(true);
            }
        }
    }
}
