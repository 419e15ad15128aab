using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// This delegate definition construct registers
    /// </summary>
    /// <param name="name">Name of the register</param>
    /// <param name="regDef">Definiton of the register</param>
    /// <param name="driver">Driver associated with this register</param>
    /// <param name="baseAddr">Base address</param>
    /// <param name="args">Construction arguments</param>
    /// <returns>Returns an IRegister</returns>
    public delegate IRegister ConstructRegDelegate( string name, RegDef regDef, IRegDriver driver, int baseAddr, object[] args );
}
