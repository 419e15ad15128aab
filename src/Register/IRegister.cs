using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// A hardware register: a name, an offset, a type, a cached value and its bit fields.
    /// Setting the value marks the register dirty; Apply writes dirty registers through the driver.
    /// </summary>
    public interface IRegister
    {
        /// <summary>Full name of the register.</summary>
        string Name { get; }

        /// <summary>Name after the first underscore.</summary>
        string NameBase { get; }

        /// <summary>Offset in the register's address space.</summary>
        int Offset { get; }

        /// <summary>Register type flags.</summary>
        RegType RegType { get; }

        /// <summary>Size of the register in bytes.</summary>
        int SizeInBytes { get; }

        /// <summary>Driver the register uses.</summary>
        IRegDriver Driver { get; }

        /// <summary>Lock object for read/modify/write sequences.</summary>
        object Resource { get; }

        /// <summary>True when the register can be read through a block refresh.</summary>
        bool IsMemoryMapped { get; set; }

        /// <summary>True for a write-only register.</summary>
        bool IsWriteOnly { get; }

        /// <summary>True when the cached value has not been written to hardware.</summary>
        bool NeedApply { get; set; }

        /// <summary>Dirty bit of the group the register belongs to.</summary>
        IDirtyBit GroupDirtyBit { get; set; }

        /// <summary>Bit fields, indexed by the bit-field enum value.</summary>
        IBitField[] Fields { get; set; }

        /// <summary>Index of the first bit field.</summary>
        int FirstBF { get; }

        /// <summary>Index of the last bit field.</summary>
        int LastBF { get; }

        /// <summary>Number of bit fields.</summary>
        int NumBitFields { get; }

        /// <summary>Cached 32-bit value; setting it marks the register dirty.</summary>
        int Value32 { get; set; }

        /// <summary>Cached 64-bit value; setting it marks the register dirty.</summary>
        long Value64 { get; set; }

        /// <summary>Returns the bit field at index.</summary>
        IBitField GetField(uint index);

        /// <summary>Reads the register from hardware and returns its 32-bit value.</summary>
        int Read32();

        /// <summary>Sets the value and writes it to hardware at once.</summary>
        void Write32(int registerValue);

        /// <summary>Sets the value and writes it to hardware at once through the given driver.</summary>
        void Write32(IRegDriver driver, int registerValue);

        /// <summary>Sets the 64-bit value and writes it to hardware at once through the given driver.</summary>
        void Write64(IRegDriver driver, long registerValue);

        /// <summary>Writes the register if dirty, or always when forced.</summary>
        void Apply(bool forceApply);

        /// <summary>Writes the register through the given driver if dirty, or always when forced.</summary>
        void Apply(IRegDriver driver, bool forceApply);

        /// <summary>Refreshes the cached value from hardware.</summary>
        void UpdateRegVal();

        /// <summary>Sets the cached value to a value read from hardware; the register stays clean.</summary>
        void UpdateRegVal32(int value);

        /// <summary>Sets the cached 64-bit value to a value read from hardware; the register stays clean.</summary>
        void UpdateRegVal64(long value);

        /// <summary>Checks that the bit fields match the bit-field type.</summary>
        void VerifyBitFields();
    }
}
