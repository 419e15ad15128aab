namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Bit-field definition that also names its register, by the register's index in the
    /// register array.
    /// </summary>
    public class BitFieldDef : BitFieldDefBase
    {
        private readonly int mRegId;

        /// <summary>
        /// Defines a one-bit field of a register.
        /// </summary>
        /// <param name="regId">index of the register in the register array</param>
        /// <param name="fieldId">bit-field enum value</param>
        /// <param name="bit">the field's bit</param>
        public BitFieldDef(int regId, int fieldId, int bit)
            : base(fieldId, bit)
        {
            this.mRegId = regId;
        }

        /// <summary>
        /// Defines a field of a register from lowBit to highBit, both included.
        /// </summary>
        /// <param name="regId">index of the register in the register array</param>
        /// <param name="fieldId">bit-field enum value</param>
        /// <param name="lowBit">lowest bit of the field</param>
        /// <param name="highBit">highest bit of the field</param>
        public BitFieldDef(int regId, int fieldId, int lowBit, int highBit)
            : base(fieldId, lowBit, highBit)
        {
            this.mRegId = regId;
        }

        /// <summary>Index of the register in the register array.</summary>
        public override int RegId { get { return this.mRegId; } }
    }
}
