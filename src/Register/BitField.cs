using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// A bit field of a register: Size bits from StartBit of the register's cached value.
    /// Setting Value changes those bits of the register, which marks the register dirty.
    /// </summary>
    public class BitField : IBitField
    {
        private static readonly ILogger mLogger = LogManager.RootLogger;
        private readonly string mName;
        private readonly int mStartBit;
        private readonly int mSize;
        private readonly long mMask;
        private readonly IRegister mRegister;

        /// <summary>
        /// Creates a bit field of a register.
        /// </summary>
        /// <param name="name">full name, "RegisterName:FieldName"</param>
        /// <param name="startBit">lowest bit of the field</param>
        /// <param name="sizeInBits">width of the field in bits</param>
        /// <param name="reg">register the field belongs to</param>
        public BitField(string name, int startBit, int sizeInBits, IRegister reg)
        {
            this.mName = name;
            this.mStartBit = startBit;
            this.mSize = sizeInBits;
            this.mMask = sizeInBits >= 64 ? -1L : (1L << sizeInBits) - 1;
            this.mRegister = reg;
        }

        /// <summary>Full name, "RegisterName:FieldName".</summary>
        public string Name { get { return this.mName; } }

        /// <summary>The part of the name after the last colon.</summary>
        public string ShortName
        {
            get { return this.mName.Substring(this.mName.LastIndexOf(':') + 1); }
        }

        /// <summary>Lowest bit of the field.</summary>
        public int StartBit { get { return this.mStartBit; } }

        /// <summary>Width of the field in bits.</summary>
        public int Size { get { return this.mSize; } }

        /// <summary>Lock object of the register.</summary>
        public object Resource { get { return this.mRegister.Resource; } }

        /// <summary>
        /// The field's bits of the register's cached value. Setting it changes only these bits
        /// (a value wider than the field is cut to the field's width) and marks the register dirty.
        /// </summary>
        public int Value
        {
            get { return (int)((this.mRegister.Value64 >> this.mStartBit) & this.mMask); }
            set
            {
                long shiftedMask = this.mMask << this.mStartBit;
                long regValue = (this.mRegister.Value64 & ~shiftedMask) | ((value & this.mMask) << this.mStartBit);
                if (this.mRegister.SizeInBytes == 8)
                    this.mRegister.Value64 = regValue;
                else
                    this.mRegister.Value32 = (int)regValue;
                this.Log(RegisterLoggingEvent.OperationType.BFSetVal, value);
            }
        }

        /// <summary>
        /// Refreshes the register from hardware and returns the field value.
        /// </summary>
        public int Read()
        {
            this.mRegister.UpdateRegVal();
            int value = this.Value;
            this.Log(RegisterLoggingEvent.OperationType.BFGetVal, value);
            return value;
        }

        /// <summary>
        /// Sets the field and writes the whole register to hardware at once.
        /// </summary>
        public void Write(int value)
        {
            this.Write(this.mRegister.Driver, value);
        }

        /// <summary>
        /// Sets the field and writes the whole register to hardware at once through the given driver.
        /// </summary>
        public void Write(IRegDriver activeDriver, int value)
        {
            this.Value = value;
            if (this.mRegister.SizeInBytes == 8)
                this.mRegister.Write64(activeDriver, this.mRegister.Value64);
            else
                this.mRegister.Write32(activeDriver, this.mRegister.Value32);
        }

        /// <summary>
        /// Applies the register (written if dirty, or forced).
        /// </summary>
        public void Apply(bool forceApply)
        {
            this.mRegister.Apply(forceApply);
        }

        /// <summary>
        /// Applies the register through the given driver (written if dirty, or forced).
        /// </summary>
        public void Apply(IRegDriver activeDriver, bool forceApply)
        {
            this.mRegister.Apply(activeDriver, forceApply);
        }

        private void Log(RegisterLoggingEvent.OperationType operation, int value)
        {
            if (mLogger.IsLoggingEnabledFor(LogLevel.Finest))
            {
                RegisterLoggingEvent logEvent = new RegisterLoggingEvent(LogLevel.Finest, value, this);
                logEvent.Operation = operation;
                mLogger.LogAppend(logEvent);
            }
        }
    }
}
