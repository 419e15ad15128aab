using System;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// A bus register of 32 bits, or of 64 bits when its RegType has the Size64 flag. It
    /// keeps a cached value: setting Value (or a bit field) marks it dirty, Apply writes a dirty
    /// register through the driver, and Read/UpdateRegVal refresh the cached value from the driver.
    /// </summary>
    public class Reg32 : RegBase
    {
        private long mValue;
        private long mShadow;

        /// <summary>
        /// Creates a Read/Write register.
        /// </summary>
        public Reg32(string name, int offset, Type bfType, IRegDriver driver)
            : base(name, offset, bfType, driver)
        {
        }

        /// <summary>
        /// Creates a register of the given type.
        /// </summary>
        public Reg32(string name, int offset, Type bfType, RegType regType, IRegDriver driver)
            : base(name, offset, bfType, regType, driver)
        {
        }

        /// <summary>
        /// Constructs the registers of a RegFactory (a ConstructRegDelegate): a memory-mapped Reg32
        /// at baseAddr plus the definition's offset.
        /// </summary>
        public static IRegister ConstructReg(string name, RegDef regDef, IRegDriver driver, int baseAddr, object[] args)
        {
            Reg32 reg = new Reg32(name, baseAddr + regDef.Offset, regDef.BFType, regDef.RegType, driver);
            reg.IsMemoryMapped = true;
            return reg;
        }

        /// <summary>8 for a register with the Size64 flag, otherwise 4.</summary>
        public override int SizeInBytes
        {
            get { return (this.mRegType & RegType.Size64) != 0 ? 8 : 4; }
        }

        /// <summary>Cached value (the low 32 bits of a 64-bit register); setting it marks the register dirty.</summary>
        public int Value
        {
            get { return this.Value32; }
            set { this.Value32 = value; }
        }

        /// <summary>Cached value (the low 32 bits of a 64-bit register); setting it marks the register dirty.</summary>
        public override int Value32
        {
            get { return (int)this.mValue; }
            set
            {
                this.SetLow32(value);
                this.NeedApply = true;
            }
        }

        /// <summary>Cached 64-bit value; setting it marks the register dirty.</summary>
        public override long Value64
        {
            get { return this.mValue; }
            set
            {
                this.SetValue(value);
                this.NeedApply = true;
            }
        }

        /// <summary>Refreshes the cached value from hardware and returns it.</summary>
        public int Read()
        {
            return this.Read32();
        }

        /// <summary>Refreshes the cached value from hardware and returns it.</summary>
        public override int Read32()
        {
            this.UpdateRegVal();
            return this.Value32;
        }

        /// <summary>Refreshes the cached value from hardware and returns it.</summary>
        public override long Read64()
        {
            this.UpdateRegVal();
            return this.mValue;
        }

        /// <summary>
        /// Reads the register's 32-bit word from hardware; the cached value is left as it is.
        /// </summary>
        public int DriverRead()
        {
            int value = this.mDriver.RegRead(this.mOffset);
            this.Log(RegisterLoggingEvent.OperationType.RegRd, value);
            return value;
        }

        /// <summary>
        /// Writes the cached value to hardware, dirty or not, and marks the register clean.
        /// </summary>
        public void DriverWrite()
        {
            this.WriteHw(this.mDriver);
        }

        /// <summary>Sets the value and writes it to hardware at once.</summary>
        public void Write(int value)
        {
            this.Write32(this.mDriver, value);
        }

        /// <summary>Sets the value and writes it to hardware at once.</summary>
        public override void Write32(int registerValue)
        {
            this.Write32(this.mDriver, registerValue);
        }

        /// <summary>Sets the value and writes it to hardware at once through the given driver (own driver if null).</summary>
        public override void Write32(IRegDriver driver, int registerValue)
        {
            this.SetLow32(registerValue);
            this.WriteHw(driver);
        }

        /// <summary>Sets the 64-bit value and writes it to hardware at once.</summary>
        public override void Write64(long registerValue)
        {
            this.Write64(this.mDriver, registerValue);
        }

        /// <summary>Sets the 64-bit value and writes it to hardware at once through the given driver (own driver if null).</summary>
        public override void Write64(IRegDriver driver, long registerValue)
        {
            this.SetValue(registerValue);
            this.WriteHw(driver);
        }

        /// <summary>
        /// Writes the register through its own driver if it is dirty, or when forced and the
        /// register allows forcing (not NoForce). Nothing is written while IsApplyEnabled is false.
        /// </summary>
        public override void Apply(bool forceApply)
        {
            this.Apply(this.mDriver, forceApply);
        }

        /// <summary>
        /// Writes the register through the given driver (own driver if null) if it is dirty, or
        /// when forced and the register allows forcing (not NoForce). Nothing is written while
        /// IsApplyEnabled is false.
        /// </summary>
        public override void Apply(IRegDriver driver, bool forceApply)
        {
            if (!this.IsApplyEnabled)
                return;
            if (this.NeedApply || (forceApply && this.IsForceAllowed))
                this.WriteHw(driver);
        }

        /// <summary>
        /// Reads the register from hardware into the cached value, which leaves it clean.
        /// </summary>
        public override void UpdateRegVal()
        {
            if (this.SizeInBytes == 8)
            {
                long value = this.mDriver.RegRead64(this.mOffset);
                this.Log(RegisterLoggingEvent.OperationType.RegRd, value);
                this.UpdateRegVal64(value);
            }
            else
            {
                int value = this.mDriver.RegRead(this.mOffset);
                this.Log(RegisterLoggingEvent.OperationType.RegRd, value);
                this.UpdateRegVal32(value);
            }
        }

        /// <summary>
        /// Sets the cached value (the low 32 bits of a 64-bit register) to a value read from
        /// hardware; the register is then clean.
        /// </summary>
        public override void UpdateRegVal32(int value)
        {
            this.SetLow32(value);
            this.NeedApply = false;
        }

        /// <summary>
        /// Sets the cached 64-bit value to a value read from hardware; the register is then clean.
        /// </summary>
        public override void UpdateRegVal64(long value)
        {
            this.SetValue(value);
            this.NeedApply = false;
        }

        /// <summary>Saves the cached value.</summary>
        public override void Push()
        {
            this.mShadow = this.mValue;
        }

        /// <summary>Restores the saved value and marks the register dirty.</summary>
        public override void Pop()
        {
            this.mValue = this.mShadow;
            this.NeedApply = true;
        }

        /// <summary>
        /// Checks every bit field: with a bit-field type, the field's short name must name the
        /// enum value of its index; and the field must lie inside the register's bits. Throws
        /// ArgumentException otherwise.
        /// </summary>
        public override void VerifyBitFields()
        {
            if (this.mFields == null)
                return;

            for (int i = 0; i < this.mFields.Length; i++)
            {
                IBitField bf = this.mFields[i];
                if (bf == null)
                    continue;

                if (this.mBFType != null)
                {
                    object parsed;
                    if (!Enum.TryParse(this.mBFType, bf.ShortName, out parsed) || Convert.ToInt32(parsed) != i)
                        throw new ArgumentException(string.Format("Bit field '{0}' does not match {1} value {2}", bf.Name, this.mBFType.Name, i));
                }
                if (bf.StartBit + bf.Size > 8 * this.SizeInBytes)
                    throw new ArgumentException(string.Format("Bit field '{0}' (bits {1}..{2}) lies outside register '{3}'", bf.Name, bf.StartBit, bf.StartBit + bf.Size - 1, this.mName));
            }
        }

        private void SetValue(long value)
        {
            this.mValue = this.SizeInBytes == 8 ? value : (int)value;
        }

        private void SetLow32(int value)
        {
            if (this.SizeInBytes == 8)
                this.mValue = (this.mValue & ~0xFFFFFFFFL) | (uint)value;
            else
                this.mValue = value;
        }

        private void WriteHw(IRegDriver driver)
        {
            if (driver == null)
                driver = this.mDriver;
            if (this.SizeInBytes == 8)
                driver.RegWrite(this.mOffset, this.mValue);
            else
                driver.RegWrite(this.mOffset, (int)this.mValue);
            this.NeedApply = false;
            this.Log(driver.IsRecordingSession ? RegisterLoggingEvent.OperationType.RegWrCS : RegisterLoggingEvent.OperationType.RegWr, this.mValue);
        }

        private void Log(RegisterLoggingEvent.OperationType operation, long value)
        {
            if (mLogger.IsLoggingEnabledFor(LogLevel.Fine))
            {
                object loggedValue = this.SizeInBytes == 8 ? (object)value : (object)(int)value;
                RegisterLoggingEvent logEvent = new RegisterLoggingEvent(LogLevel.Fine, loggedValue, this);
                logEvent.Operation = operation;
                mLogger.LogAppend(logEvent);
            }
        }
    }
}
