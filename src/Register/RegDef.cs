using System;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Definition of one register in a register table: its index in the register array, its
    /// offset, its bit-field enum type and its register type.
    /// </summary>
    public class RegDef
    {
        /// <summary>
        /// Defines a Read/Write register.
        /// </summary>
        /// <param name="id">index of the register in its array (its register-name enum value)</param>
        /// <param name="offset">offset of the register, relative to the factory's base address</param>
        /// <param name="bfType">bit-field enum type, or null for a register without bit fields</param>
        public RegDef(int id, int offset, Type bfType)
            : this(id, offset, bfType, RegType.RW)
        {
        }

        /// <summary>
        /// Defines a register of the given type.
        /// </summary>
        /// <param name="id">index of the register in its array (its register-name enum value)</param>
        /// <param name="offset">offset of the register, relative to the factory's base address</param>
        /// <param name="bfType">bit-field enum type, or null for a register without bit fields</param>
        /// <param name="regType">register type flags</param>
        public RegDef(int id, int offset, Type bfType, RegType regType)
        {
            this.Id = id;
            this.Offset = offset;
            this.BFType = bfType;
            this.RegType = regType;
        }

        /// <summary>Index of the register in its array.</summary>
        public int Id { get; private set; }

        /// <summary>Offset of the register, relative to the factory's base address.</summary>
        public int Offset { get; private set; }

        /// <summary>Bit-field enum type, or null.</summary>
        public Type BFType { get; private set; }

        /// <summary>Register type flags.</summary>
        public RegType RegType { get; private set; }
    }
}
