namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Definition of one bit field: its field id (bit-field enum value) and its bits, either a
    /// single bit or a range from a low bit to a high bit, both included.
    /// </summary>
    public class BitFieldDefBase
    {
        /// <summary>
        /// Defines a one-bit field.
        /// </summary>
        /// <param name="fieldId">bit-field enum value</param>
        /// <param name="bit">the field's bit</param>
        public BitFieldDefBase(int fieldId, int bit)
            : this(fieldId, bit, bit)
        {
        }

        /// <summary>
        /// Defines a field from lowBit to highBit, both included.
        /// </summary>
        /// <param name="fieldId">bit-field enum value</param>
        /// <param name="lowBit">lowest bit of the field</param>
        /// <param name="highBit">highest bit of the field</param>
        public BitFieldDefBase(int fieldId, int lowBit, int highBit)
        {
            this.FieldId = fieldId;
            this.StartBit = lowBit;
            this.SizeInBits = highBit - lowBit + 1;
        }

        /// <summary>Bit-field enum value.</summary>
        public int FieldId { get; private set; }

        /// <summary>Lowest bit of the field.</summary>
        public int StartBit { get; private set; }

        /// <summary>Width of the field in bits.</summary>
        public int SizeInBits { get; private set; }

        /// <summary>
        /// Index of the register the field belongs to in the register array; 0 for a definition
        /// that names no register.
        /// </summary>
        public virtual int RegId { get { return 0; } }
    }
}
