using System;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Register handle whose bit fields are looked up by the enum T. When the register was built
    /// with another bit-field enum (custom fields), a field is found by its T name among the
    /// register's fields, and a name the register lacks gives null.
    /// </summary>
    /// <typeparam name="T">bit-field enum type</typeparam>
    public class Reg32T<T> : Reg<T> where T : struct
    {
        private readonly bool mCustomFields;

        /// <summary>
        /// Creates a handle on a register whose bit fields are of type T.
        /// </summary>
        public Reg32T(IRegister register)
            : this(register, false)
        {
        }

        /// <summary>
        /// Creates a handle on a register.
        /// </summary>
        /// <param name="register">the register</param>
        /// <param name="customFields">true if the register's bit-field type is not T</param>
        public Reg32T(IRegister register, bool customFields)
            : base(register)
        {
            this.mCustomFields = customFields;
        }

        /// <summary>
        /// Returns the bit field T names, or null if the register has no such field.
        /// </summary>
        public IBitField Field(T field)
        {
            if (!this.mCustomFields)
                return this.mRegister.GetField((uint)Convert.ToInt32(field));

            string name = field.ToString();
            IBitField[] fields = this.mRegister.Fields;
            if (fields != null)
            {
                foreach (IBitField bf in fields)
                {
                    if (bf != null && bf.ShortName == name)
                        return bf;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the register through the given driver if it is dirty, or when forced.
        /// </summary>
        public void Apply(IRegDriver driver, bool bForceApply)
        {
            this.mRegister.Apply(driver, bForceApply);
        }
    }
}
