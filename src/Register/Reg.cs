namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Typed handle on a register; T names the register's bit fields (Reg&lt;int&gt; for a
    /// register used as a plain value).
    /// </summary>
    /// <typeparam name="T">bit-field enum type</typeparam>
    public class Reg<T>
    {
        /// <summary>The register behind the handle.</summary>
        protected readonly IRegister mRegister;

        /// <summary>
        /// Creates a handle on a register.
        /// </summary>
        /// <param name="register">the register</param>
        public Reg(IRegister register)
        {
            this.mRegister = register;
        }

        /// <summary>
        /// Sets the register value and writes it to hardware at once.
        /// </summary>
        /// <param name="value">register value</param>
        public void Write(int value)
        {
            this.mRegister.Write32(value);
        }
    }
}
