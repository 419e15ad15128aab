/*
 * Pairs an eCommonReg identifier with an integer address; the constructor sets both fields.
 */
namespace Keysight.ModularInstruments.Core.Module
{
    public struct CommonRegAddr
    {
        public eCommonReg eRegEnum;
        public int addr;
        
        public CommonRegAddr(eCommonReg reg, int addr)
        {
            eRegEnum = reg;
            this.addr = addr;
        }       
    };
}
