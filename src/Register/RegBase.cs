using Keysight.ModularInstruments.Core;
using System;
using System.Drawing.Imaging;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Keysight.ModularInstruments.Core.Utility;


namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// <para>Defines base interface for a register class.  Specific types of registers should 
    /// inherit from this class.</para>
    /// <para> This class also implements <i>IEnumerator</i> so that one can iterate through 
    /// all the bit fields in this register when <i>BFType</i> is defined.</para>
    /// <para>
    /// <b> BitFields:</b><br/>
    /// The constructor parameters provide the bit field type, which is generally defined with 
    /// an <i>enum</i>. If that is not defined, the parameter can be omitted or a type of <i>null</i> 
    /// can be passed in.  The type is saved as a <i>BFType</i> parameter that can be checked by the framework.
    /// Derived classes can call the <i>SetField()</i> function to define the functionality of bit fields. 
    /// The base class holds an array of <i>MemberBitField</i> objects. When defining a new class, which 
    /// will inherit this one, your constructor should initialize the array with the number of BitFields
    /// and call <i>SetField</i> to fill up the defined fields. See example below:
    /// <code> 
    ///  public class RegCCFG : MemberRegister
    ///  {
    ///      // defines the MemberBitField values
    ///      public enum Fields
    ///      {   
    ///          ConditionChainLength,     //  CC_LEN has index 0
    ///          SubsystemConfig,          //  SUB_CFG has index 1
    ///      }
    ///      
    ///      #region     Constructors
    ///      public RegCCFG(object driver):base("CFGR_CC",RegCCFG.Address,typeof(RegCCFG.Fields),driver)
    ///      {
    ///          // the BitField objects are set with the custom defined names
    ///          this.SetField((int)RegCCFG.Fields.ConditionChainLength, 
    ///                              new MemberBitField(32,(uint)RegCCFG.Fields.ConditionChainLength, this));
    ///          this.SetField((int)RegCCFG.Fields.SubsystemConfig, 
    ///                              new MemberBitField(17,(uint)RegCCFG.Fields.SubsystemConfig, this));
    ///      }
    ///
    ///
    ///      #endregion  //   constructors
    ///      
    ///      #region Properties
    ///      public MemberBitField ConditionChainLength 
    ///      { get{ return this.mBitFields[(int)RegCCFG.Fields.ConditionChainLength];}}
    ///      public MemberBitField SubsystemConfig 
    ///      { get{ return this.mBitFields[(int)RegCCFG.Fields.SubsystemConfig];}}
    ///      #endregion                             
    /// 
    ///  }
    /// </code>
    /// The <i>SetField()</i> is a function with BF index as the first parameter followed by a <i>MemberBitfield</i> 
    /// object.  That object will define the size of the bit fiels as well as the <i>offset</i> (location) in the 
    /// register where the bit field value resides.  It takes a string name, which can used to apply friendly
    /// names to the bit field.
    /// To access individual bit fields, application layer code can access these members via the register's 
    /// index operator. Example:
    /// <example>
    /// This example demonstrates how to access the bit fields of an RF channel AcuUpper LO DAC enable register.  
    /// The <i>LODACHCFG.EnableRwAuto[0]</i> accesses the enable field for LO0. Value field of a 
    /// bit field (<i>MemberBitField</i>) can be accessed via a .Value or using a behavior such as Auto..
    /// To write the value to HW, the LODACHCFG.Write() method needs to be called(once you have verified
    /// that the register is indeed "dirty").
    /// <code>
    /// public override void Open()
    ///      {
    ///          base.Open();
    ///          this.Send("LOCAD_ENBL [1] 1"); //enable acu up LO1 DAC - this sets Lo front output divider to divide by 2
    ///
    ///          if (LODACHCFG.EnableRwAuto[0] != 0)
    ///          {
    ///              Debug.Assert(false);
    ///              throw new Keysight.ModularInstruments.Core.Utility.McException("Error enabling acu LO1 DAC");
    ///          }
    ///
    ///          if (LODACHCFG.IsDirty)
    ///              LODACHCFG.Write();
    ///      }        
    /// </code>
    /// </example>
    ///</para>
    /// </summary>
	[System.Reflection.Obfuscation(Feature = "controlflow=false")]
	public abstract class RegBase: IRegister, IEnumerator, IEnumerable
    {
        #region Private member variables

        /// <summary>
        /// Lock object that callers take around a group of related register operations; the
        /// Resource setter can swap it for a shared one.
        /// </summary>
        protected object mResource = new object();
        protected readonly string mName;
        /// <summary>
        /// Stays -1 until the Fields setter runs. Reset() starts the enumerator at this value minus
        /// one, so enumeration begins at the first non-null field.
        /// </summary>
        protected int mFirstBFvalue = -1;

        protected bool mDirty;
        protected IDirtyBit mGroupDirtyBit;

        protected RegType mRegType;

        protected Type mBFType;
        protected RegSet mRegSet;
        protected IRegDriver mDriver;

        protected IBitField[] mFields;
        private int mIEnumerableIndex;
        protected int mOffset;
        protected int mNumBFs;
        protected static Keysight.ModularInstruments.Core.Utility.Log.ILogger mLogger = Utility.Log.LogManager.RootLogger;
        #endregion

        #region Constructors

        protected RegBase(string name, int offset, Type bfType, IRegDriver driver)
            : this(name, offset, bfType, RegType.RW, driver)
        { }

        /// <summary>
        /// Creates a base register object at specific offset
        /// </summary>
        /// <param name="name">friendly name for the register.   Should not be empty</param>
        /// <param name="offset">address of the register to be accessed relative to a module</param>
        /// <param name="regType">typically <i>RegType</i> is RW (Read/Write),
        /// WO (Write Only), RO (Read Only), etc</param>
        ///<param name="bfType">type containing bit field definition.  Pass in <i>null</i> if the
        ///type is not available</param>
        /// <param name="driver">Instrument object used to communicate with the module, which implements
        /// <i>IRegDriver</i></param>
        protected RegBase(string name, int offset, Type bfType, RegType regType, IRegDriver driver)
        {
            this.mName = name;
            this.mOffset = offset;
            this.mBFType = bfType;

            this.mDriver = driver;

            this.mRegType = regType;
            // Each flag is a separate bit test on RegType, so a register can carry several of them
            // at once.
            this.IsReadOnly = (this.mRegType & RegType.RO) != 0;
            this.IsWriteOnly = (this.mRegType & RegType.WO) != 0;
            this.IsVolatileReadWrite = (this.mRegType & RegType.VolatileRw) != 0;
            this.IsNoForce = (this.mRegType & RegType.NoForce) != 0;
            // Always the exact inverse of IsNoForce.
            this.IsForceAllowed = (this.mRegType & RegType.NoForce) == 0;
            this.IsNoValue = (this.mRegType & RegType.NoValue) != 0;
            this.IsNoValueFilter = (this.mRegType & RegType.NoValueFilter) != 0;
            this.IsFeldspar = (this.mRegType & RegType.Feldspar) != 0;
            this.IsCommand = (this.mRegType & RegType.Cmd) != 0;
            this.IsEvent = (this.mRegType & RegType.Event) != 0;
            // A register that allows forcing starts dirty, so its first Apply writes it even if
            // nothing was set. A NoForce register starts clean.
            this.mDirty = this.IsForceAllowed;
            this.IsApplyEnabled = true;
            this.IsMemoryMapped = false;

            // This virtual call runs inside the base constructor, before the derived constructor
            // body. The UpdateRegVal override therefore sees the register before any
            // SetField/AddField calls have been made.
            if ((this.mRegType & RegType.InitializeAtCreation) != 0)
            {
                this.UpdateRegVal();
            }

        }
        #endregion    // Constructors

        #region Public member funcions

        #region IEnumerable members


        /// <summary>
        /// Returns current enumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // The register is its own enumerator, so every foreach on it shares one index. The
            // index is reset here, so each enumeration starts at the first bit field.
            this.mIEnumerableIndex = Math.Max(this.mFirstBFvalue, 0) - 1;
            return this;
        }
        #endregion

        #region ISettable members
        /// <summary>
        /// Size of the register in bytes.
        /// </summary>
        public abstract int SizeInBytes { get; }

        /// <summary>
        /// 32-bit value of the register.
        /// </summary>
        public abstract int Value32 { get; set; }

        /// <summary>
        /// 64-bit value of the register.
        /// </summary>
        public abstract long Value64 { get; set; }

        /// <summary>
        /// Reads value 32-bit value from register.
        /// </summary>
        /// <returns>port value</returns>
        public abstract int Read32();

        /// <summary>
        /// Reads 64-bit value from register
        /// </summary>
        /// <returns>64-bit register value</returns>
        public abstract long Read64();

        /// <summary>
        /// Writes registerValue to register.  If register is MemoryMapped,
        /// then it will use the driver to do that (it must have been passed into
        /// mem mapped register constructor.)
        /// </summary>
        /// <param name="registerValue">value to be set to the register</param>
        public abstract void Write32(int registerValue);

        /// <summary>
        /// Writes registerValue to register.  If register is MemoryMapped,
        /// then the driver parameter is ignored.   Otherwise, the driver
        /// pass in will be used.  This is useful for serial ports that have
        /// multiple drivers.
        /// </summary>
        /// <param name="driver">will be used if register is not memory mapped.  Ignored
        /// if it is memory mapped.</param>
        /// <param name="registerValue">value to be set to the register</param>
        public abstract void Write32(IRegDriver driver, int registerValue);

        /// <summary>
        /// Writes 64-bit (long) to the register, which is 64 bits wide.
        /// </summary>
        /// <param name="registerValue">64-bit value to set</param>
        public abstract void Write64(long registerValue);

        /// <summary>
        /// Writes 64-bit (long) to the register, which is 64 bits wide.
        /// </summary>
        /// <param name="driver">Driver used only if this register was
        /// not mem mapped</param>
        /// <param name="registerValue">64-bit value to set</param>
        public abstract void Write64(IRegDriver driver, long registerValue);

        #endregion
        
        #region Mimic enumerator

        public bool MoveNext()
        {
            // A register without a field array enumerates as empty.
            if (this.mFields == null)   // just checking
                return false;

            // The index is advanced before the bound check. After Reset() (FirstBF - 1), the first
            // MoveNext therefore lands on FirstBF.
            this.mIEnumerableIndex++;

            return this.mIEnumerableIndex < this.mFields.Length;
        }


        public void Reset() { this.mIEnumerableIndex = this.mFirstBFvalue - 1; }

        public object Current
        {
            get
            {
                // Valid only after MoveNext returned true; any other index throws
                // IndexOutOfRangeException.
                return this.mFields[this.mIEnumerableIndex];
            }
        }
        #endregion

        /// <summary>
        /// Writes register instance to HW, writing every bit field regardless of
        /// whether that bit field has been modified or not.
        /// </summary>
        /// <param name="forceApply">overrides BF's NoForce setting if true</param>

        public abstract void Apply(bool forceApply);

        /// <summary>
        /// Applies register using passed-in driver instead of the registers own driver
        /// reference.
        /// </summary>
        /// <param name="driver">used only if register is not memory mapped.</param>
        /// <param name="forceApply"></param>
        public abstract void Apply(IRegDriver driver, bool forceApply);
        /// <summary>
        /// <para> Reads 32-bit value from the AcuChannel2.   It assumes the BitField bits are
        /// non-overlapping, i.e. they don't share common bits</para>
        /// <para> It will set the values to each bit field that is not disabled.  If
        /// the register is disabled, no changes are made.  If a bit field is
        /// disabled, it will not be modified</para>
        /// </summary>        
        public abstract void UpdateRegVal();
        
        /// <summary>
        /// <para> Sets and reads 32-bit value for writing into the AcuChannel2 register.   
        /// It assumes the BitField bits are non-overlapping, i.e. they don't share common bits</para>
        /// <para> It will set the values to each bit field that is not disabled.  If
        /// the register is disabled, no changes are made.  If a bit field is
        /// disabled, it will not be modified</para>
        /// </summary>
        /// <param name="value">value of 32 bit register</param>
        public abstract void UpdateRegVal32(Int32 value);

        /// <summary>
        /// <para> Sets and reads 64-bit value for writing into the AcuChannel2 register.   
        /// It assumes the BitField bits are non-overlapping, i.e. they don't share common bits</para>
        /// <para> It will set the values to each bit field that is not disabled.  If
        /// the register is disabled, no changes are made.  If a bit field is
        /// disabled, it will not be modified</para>
        /// </summary>
        /// <param name="value">value of 64 bit register</param>
        public abstract void UpdateRegVal64(Int64 value);
        #endregion   //    Public member funcions

        /// <summary>
        /// Pushes the current values in the register to the shadow
        /// value.  Derived classes must implement.
        /// </summary>
        public abstract void Push();

        /// <summary>
        /// Pops the current shadow values in the register into the
        /// current value of register.  Also sets the instance as
        /// dirty since the instance value now no longer is matched with
        /// hardware.  Derived classes must implement.
        /// </summary>
        public abstract void Pop();
        #region Properties
        #region Resources

        /// <summary>
        /// Driver object which owns this register.  It can be used to
        /// do IO instead of the register's kernel driver if a register can 
        /// be used on multiple drivers.   For lower specific registers, it
        /// override this with the cDriver in the constructor.
        /// </summary>
        public IRegDriver Driver { get { return this.mDriver; } }
        /// <summary>
        /// Allows locking across a block of related register operations, for example a
        /// read/modify/write.  The lock must be applied by an external object.  Not thread-safe 
        /// </summary>
        public object Resource { get { return this.mResource; } set { lock(this.mResource) { this.mResource = value; } } }
        #endregion
        /// <summary>
        /// Returns friendly Name provided for this register
        /// </summary>
        public string Name { get { return this.mName; } }

        /// <summary>
        /// Returns rest of the name after  the register class name, which ends with
        /// an underscore to identify the register.  If there is no underscore, it returns
        /// <i>Name</i>
        /// </summary>
        public string NameBase
        {
            get
            {
                // Example: "CFGR_CC" gives "CC". An underscore at position 0 is not treated as a
                // separator, so "_CC" is returned whole.
                int uscorePos = this.mName.IndexOf('_');
                if (uscorePos > 0)
                    return this.mName.Substring(uscorePos + 1);
                return this.mName;
            }
        }

        /// <summary>
        /// Register offset, usually relative to a module's register map.
        /// </summary>
        public int Offset { get { return this.mOffset; } }


        /// <summary>
        /// Returns the RegisterType (usually RW, RO, or WO) of
        /// this instance.
        /// </summary>
        public RegType RegType { get { return this.mRegType; } }

        /// <summary>
        /// Gets or sets whether this register is memory mapped.
        /// </summary>
        public bool IsMemoryMapped { get; set; }

        /// <summary>
        /// Gets & sets whether this register's <i>Apply()</i> method should
        /// actually write to HW or not.   This parameter was provided  to allow a 
        /// group of registers to be initialized to match HW in a any function
        /// using the registers
        /// </summary>
        public bool IsApplyEnabled { get; set; }

        /// <summary>
        /// Determines whether this register has any bit fields that need
        /// to be written to the HW  -  in other words HW doesn't have the
        /// same value set as this register instance.
        /// <para> This propagates up to a group if member of group, and to a RegSet if a member of 
        /// a RegSet in which case the RegSet:= or logic decides if RegSet.NeedApply -
        /// for more detail, see RegSet:= or logic</para>
        /// </summary>
        public virtual bool NeedApply 
        {
            get
            {
                // While in a RegSet, the set's state is reported and this register's own flag is
                // ignored.
                if (this.mRegSet != null)
                    return this.mRegSet.NeedApply;
                
                return this.mDirty; 
            }
            set 
            {
                this.mDirty = value;

                // Only a true value reaches the group; clearing this register never clears the
                // group bit.
                if(value && this.mGroupDirtyBit != null)
                    this.mGroupDirtyBit.IsDirty = true;

                // The RegSet receives both true and false.
                if (this.mRegSet != null)
                    this.mRegSet.NeedApply = value;
            }
        }

        public IDirtyBit GroupDirtyBit
        {
            get { return this.mGroupDirtyBit; }
            set
            {
                this.mGroupDirtyBit = value;
                // A group attached to an already dirty register is marked at once, so the pending
                // change is not lost from the group.
                if (this.NeedApply && this.mGroupDirtyBit != null)
                {
                    this.mGroupDirtyBit.IsDirty = true;
                }
            }
        }
        
        /// <summary>
        /// Used in in derived classes with bit fields - use <i>FirstBF</i>
        /// to scroll through the enumerated possibilities for bit fields.
        /// </summary>
        public Type BFType { get { return this.mBFType; } }

        /// <summary>
        /// First bit field associated with this register(has specified type).  -1 if <i>BFType</i> is null
        /// </summary>
        public int FirstBF { get { return this.mFirstBFvalue; } }

        /// <summary>
        /// Last bit field associated with this register (iff BFtype), otherwise -1
        /// </summary>
        public int LastBF { get { return this.mFirstBFvalue + this.mNumBFs - 1; } }

        /// <summary>
        /// Number of bit fields defined for this register.
        /// </summary>
        public int NumBitFields { get { return this.mNumBFs; } }

        /// <summary>
        /// No bounds or null check; the derived constructor must allocate mFields before calling
        /// this.
        /// </summary>
        protected void SetField(int i, IBitField bf){ this.mFields[i] = bf; }
        
        /// <summary>
        /// Returns bit field object at <i>BFType</i> enumeration index <i>i</i>
        /// </summary>
        /// <param name="i">index of the bitfield typically defined with
        /// an <i>enum</i></param>
        /// <returns><i>IBitField</i> object</returns>
        public IBitField GetField(uint i) { 
            // LastBF is FirstBF + NumBitFields - 1. Example: FirstBF 0 with 3 fields accepts
            // indices 0 to 2.
            if(i > this.LastBF)
                throw new System.ApplicationException("Field index exceeds numBitFieldsFields");

            return this.mFields[i];
        }

        /// <summary>
        /// Returns IBitField object at <i>BFType</i> enumeration index <i>i</i> -
        /// identical to GetField(i);
        /// </summary>
        /// <param name="i">index value</param>
        /// <returns><i>IBitField</i> object</returns>
        public IBitField Field(uint i) {
            if(i > this.LastBF)
                throw new System.ApplicationException("Field index exceeds numBitFieldsFields");

            return this.mFields[i]; 
        }
        /// <summary>
        /// Returns IBitField object at <i>BFType</i> enumeration index <i>i</i> -
        /// identical to Field(i) and GetField(i);
        /// </summary>
        /// <param name="i">index value</param>
        /// <returns><i>IBitField</i> object</returns>
        public IBitField this[uint i] { get { return this.Field(i); } }

        /// <summary>
        /// Defines a <i>MemberBitField</i> object with given bitfield "address".
        /// The string representation is added as the bitfield name.
        /// </summary>
        /// 
        /// <example>
        /// For example, given the following bit field enum, and a register with the type set:
        /// <code>
        /// //  this is an enum variable in our register
        /// public enum Fields
        /// {
        ///     En0,
        ///     Sel0,
        ///     En1,
        ///     Sel1,
        ///     Reserved,
        ///     En2,
        ///     Sel2,
        /// }
        /// 
        /// public override void  AddBitFieldValues(IBitField[] values)
        /// {                                               //   bit offset is defined by enum name above
        ///     for(int i = 0; i < values.Length; i++)     // last BF's name is Fields.Sel4        
        ///         this.AddField(MemberBitField(1, i));   // .Value was 0..4, .MaxValue = 1, .MinValue = 0
        ///
        ///     this.AddField(MemberBitField(2, i));       //                .Value was 2, .MaxValue = 3, .MinValue = 0
        ///     this.AddField(MemberBitField(1, i +3));     //             .Value=3, .MaxValue=1, .MinValue=0
        ///     this.AddField(MemberBitField(3, i +4));     //             .Value=4, .MaxValue=7, .MinValue=0  
        ///   }
        /// </code>
        /// </example>
        /// In the example above, notice that the bit field objects are made when each <i>AddField</i> is called.
        /// OK, lets continue the example a bit.   No show me how you access the values, using the <i>enum</i> name
        /// which I defined above in the <i>Fields</i> enum, and the register name RegXYZ:
        /// <pre>
        ///   RegXYZ rxyz = new RegXYZ(); 
        ///   
        ///   rxyz[Fields.En0] = 1;
        ///   rxyz[Fields.Sel0] = 0;
        ///   rxyz[Fields.En1] = 1;
        ///   rxyz[Fields.Sel1] = 1;
        ///   rxyz[Fields.En2] = 0;
        ///   rxyz[Fields.Sel2] = 3;
        ///   // we have not set reserved, of course one should use Reserved.Value = 0;
        ///   
        ///   // always verify bitfields are being set with enums correctly.
        ///   // throws if they are not set correctly.
        ///   rxyz.VerifyBitFields();
        ///   </pre>
        ///   At this point, the register is set.  To change rxyz register values to match
        ///   HW set values, client can use <i>rxyz.UpdateRegVal();</i>  Then the values will all
        ///   match whatever you set in code with HW.  
        ///   Next, to change the HW using the register (say for example in a channel number property) use:
        ///   <pre>rxyz.Apply(); // set new value to instrument</pre>
        ///   
        ///
        /// <para> It is possible to read the hardware and see what values are in it and use rxyz.VerifyBitFields() to
        /// see if your enums are defined correctly.   You can also just reset an instance
        /// enum like this:  <br/>
        /// <i>rxyz[Fields.En0] = rxyz[Fields.Sel0].Value + 2;</i> </para>
        /// 
        /// </summary>
        /// <param name="bf">Bit Field instance to be set</param>
        public void AddField(IBitField bf)
        {
            if (this.mBFType == null)
                throw new System.Exception("Can't add bit fields to a register that does not contain bitfields.");             

            // Example: "CFGR:En0" yields "En0", and the old form "CFGR En0" also yields "En0".
            // With neither a colon nor a space, both searches give position 0 and the whole name
            // is parsed.
            string name = bf.Name;

            //Syntax 'RegisterName: Bit Field Name'
            int pos = name.LastIndexOf(":", StringComparison.InvariantCultureIgnoreCase) + 1;

            if (pos == 0)   // support for old syntax:  'Register Name Bit Field Name'
                pos = name.LastIndexOf(" ", StringComparison.InvariantCultureIgnoreCase) + " ".Length;

            string enumStr = name.Substring(pos, name.Length - pos);
            int i;
            try
            {
                // The parsed enum value is used directly as the array index, so enum values must
                // lie inside the bounds of mFields.
                i = (int)System.Enum.Parse(this.mBFType, enumStr);
            }
            catch
            {
                // Any parse failure, including an unknown name, is reported with the full bit
                // field name.
                throw new System.ArgumentException("No enum match found for BitField name '" + name + "'");
            }


            this.SetField(i, bf);

        }

        public virtual void VerifyBitFields()
        {
            if (this.mBFType == null)
                return;

            int i = 0;
            foreach(IBitField bf in this.mFields)
            {
                if (i >= this.mFirstBFvalue)
                {
                    
                }

                i++;
            }
        }

        /// <summary>
        /// Gets or sets all bit fields in this register.
        /// </summary>
        /// <remarks>
        /// Bit fields should only be defined this way in MMregisters constructors. The BF-types for
        /// the MMRegister are not defined in the constructor, therefore one does not know where 
        /// the first BF type is. The constructor can call <b>reg.Fields = this.mFields</b>
        /// and the BFType check logic will be bypassed. <br/>
        /// This property gets set and use by the SetField and AddField functions.
        /// </remarks>
        public virtual IBitField[] Fields
        {
            get { return this.mFields; } 
            set 
            { 
                this.mFields = value;
                
                // The first non-null slot becomes FirstBF. Example: [null, null, a, b] gives
                // FirstBF 2 and NumBitFields 2. If every slot is null, FirstBF stays 0 and
                // NumBitFields equals the array length.
                this.mFirstBFvalue = 0;
                for (int i = 0; i < this.mFields.Length; i++)
                {
                    if (this.mFields[i] != null)
                    {
                        this.mFirstBFvalue = i;
                        break;
                    }
                }
                this.mNumBFs = this.mFields.Length - this.mFirstBFvalue;
            }
        }
        public bool IsCommand { get; private set; }
        public bool IsEvent { get; private set; }
        public bool IsWriteOnly { get; private set; }
        public bool IsReadOnly { get; private set; }
        public bool IsVolatileReadWrite { get; private set; }
        public bool IsNoForce { get; private set; }
        public bool IsForceAllowed { get; private set; }
        public bool IsNoValue { get; private set; }
        public bool IsNoValueFilter { get; private set; }
        public bool IsFeldspar { get; private set; }
        #endregion    //  Properties
        #region Internal member functions

        /// <summary>
        /// Adds this base register to a regset
        /// </summary>
        /// <param name="rs"></param>
        internal void PutRegInRegSet(RegSet rs)
        {
            // Once set, NeedApply reads and writes go to this RegSet.
            this.mRegSet = rs;
        }
        #endregion    //    Internal member functions

    }
}
