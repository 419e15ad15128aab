namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// A run of bits inside a register. Its value is the register's bits from StartBit,
    /// Size bits wide, shifted down to bit 0.
    /// </summary>
    public interface IBitField
    {
        /// <summary>Full name, "RegisterName:FieldName".</summary>
        string Name { get; }

        /// <summary>The field name without the register name.</summary>
        string ShortName { get; }

        /// <summary>Lowest bit of the field in the register.</summary>
        int StartBit { get; }

        /// <summary>Width of the field in bits.</summary>
        int Size { get; }

        /// <summary>Lock object of the register the field belongs to.</summary>
        object Resource { get; }

        /// <summary>Field value in the register's cached value; setting it marks the register dirty.</summary>
        int Value { get; set; }

        /// <summary>Reads the register from hardware and returns the field value.</summary>
        int Read();

        /// <summary>Sets the field value and writes the register at once.</summary>
        void Write(int value);

        /// <summary>Sets the field value and writes the register at once through the given driver.</summary>
        void Write(IRegDriver activeDriver, int value);

        /// <summary>Writes the register if it is dirty or forced.</summary>
        void Apply(bool forceApply);

        /// <summary>Writes the register through the given driver if it is dirty or forced.</summary>
        void Apply(IRegDriver activeDriver, bool forceApply);
    }
}
