/*
 * Builds a register set with one write-only register at offset 0 of baseAddress, carrying a single
 * Value bit field defined from extendedAddressLsb, adds it to the register manager under
 * groupName, and exposes it as a typed ExtendedAddress register.
 */
using System.Reflection;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Memory
{
    public class MemoryBlockWindowRegisterSet : AbstractRegisterSet
    {
        static readonly RegDef[] mRegisterDefinitions = new RegDef[] {
            new RegDef(0, 0, typeof(ExtendedAddressBF), RegType.Write),
        };

        public Reg32T<ExtendedAddressBF> ExtendedAddress { get; private set; }

        [ObfuscationAttribute(Exclude = true)]
        public enum RegisterNames
        {
            ExtendedAddress,
        }

        [ObfuscationAttribute(Exclude = true)]
        public enum ExtendedAddressBF
        {
            Value,
        }

        public MemoryBlockWindowRegisterSet(ICoreModule module, IRegDriver regDriver, IRegManager registerManager, string groupName, int baseAddress, int extendedAddressLsb)
        {
            var regFactory = new RegFactory(baseAddress, module, Reg32.ConstructReg);
            // CreateBitFields takes this Registers array, so the registers must be created first.
            Registers = regFactory.CreateRegArray(mRegisterDefinitions, typeof(RegisterNames), regDriver, module.ModuleName);

            // These definitions are built in the constructor rather than in a static table because
            // they use the extendedAddressLsb argument.
            BitFieldDef[] bitFieldDefinitions = new BitFieldDef[] {
                new BitFieldDef(0, 0, extendedAddressLsb, 31),        // Value
                };
            regFactory.CreateBitFields(bitFieldDefinitions, Registers, module.ModuleName);

            registerManager.AddGroup(groupName, Registers);

            // RegisterNames.ExtendedAddress is 0, the index of the only register in Registers.
            ExtendedAddress = new Reg32T<ExtendedAddressBF>(Registers[(int)RegisterNames.ExtendedAddress]);
        }
    }
}
