/*
 * Groups an array of registers with one group dirty bit and a call that sets initial values.
 */
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Register
{
    public interface IRegisterSet
    {
        IRegister[] Registers { get; }
        IDirtyBit GroupDirtyBit { get; }
        void SetInitialValues( );
    }
}
