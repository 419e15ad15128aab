using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// This delegate definition construct Bit Fields
    /// </summary>
    /// <param name="bitFieldName">Name of the bit field</param>
    /// <param name="nameEnum">Name of field ( for fast comparison )</param>
    /// <param name="startBit">Start bit</param>
    /// <param name="sizeInBits">Size in bits</param>
    /// <param name="reg">Parent Register</param>
    /// <param name="args">Construction arguments</param>
    /// <returns>Constructed bit field</returns>
    public delegate IBitField ConstructFieldDelegate( string bitFieldName, int nameEnum, int startBit, int sizeInBits, IRegister reg, object args );
}
