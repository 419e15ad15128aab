/*
 * Builds and holds the register and buffer objects common to the module classes derived from it:
 * register arrays for the common, common-carrier, carrier, plug-in, 64-bit plug-in and JTAG
 * groups, plus the common buffers, each handed to the base register manager under a group name. A
 * derived class calls CreateCommonRegisters, which creates the buffers, then the common and JTAG
 * registers with their bit fields, then the typed accessors, and finally writes the event and
 * interrupt-mask registers. After that, the Apply methods push register values through a driver,
 * and the Refresh methods call the module's refresh on each group. The plug-in refresh first asks
 * the hardware to update its shadow registers, and the carrier FPGA version is read once, at
 * construction.
 */
namespace Keysight.ModularInstruments.Core.Module {
    using Keysight.ModularInstruments.Core.Register;
    using System;
    using System.Reflection;
    using System.Threading;
    using Keysight.ModularInstruments.Common.IO;
    using Keysight.ModularInstruments.Core.Utility;

    /// <summary>
    /// Base for a module's register map. Derived classes supply carrier and plug-in apply logic and
    /// may fill the carrier and plug-in arrays through the protected setters; this class itself
    /// creates only the common registers, JTAG registers and common buffers.
    /// </summary>
    public abstract class CommonReg : RegManager, IDisposable {
        protected string mModuleName;
        protected Keysight.ModularInstruments.Core.Module.ICoreModule mModule;
        /// <summary>
        /// Carrier FPGA version cached by the constructor, so CarrierFpgaVersionGTE never reads the
        /// hardware again.
        /// </summary>
        private readonly int mFpgaVersion;
        public const string GROUP_BUFFERS = "Buffers";
        public const string GROUP_CARRIER = "Carrier";
        public const string GROUP_COMMON = "Common";
        public const string GROUP_COMMON_CARRIER = "CommonCarrier";
        public const string GROUP_EIGER_CARRIER = "EigerCarrier";
        public const string GROUP_JTAG = "JTAG";
        public const string GROUP_PLUGIN = "Plugin";
        public const string GROUP_PLUGIN64 = "Plugin64";
        public const string GROUP_FELDSPAR = "Feldspar";
        public const string GROUP_FELDSPAR_STATUS = "FeldsparStatus";
        /// <summary>
        /// The arrays below are indexed by enum value (eCommonReg, JtagReg, ComCarrBuf) and stay
        /// null until their protected setter runs.
        /// </summary>
        private Keysight.ModularInstruments.Core.Register.IRegister[] mRegArrayCommon;
        private Keysight.ModularInstruments.Core.Register.IRegister[] mRegArrayPlugIn;
        private Keysight.ModularInstruments.Core.Register.IRegister[] mRegArrayPlugIn64;
        private Keysight.ModularInstruments.Core.Register.IRegister[] mRegArrayCarrier;
        private Keysight.ModularInstruments.Core.Register.IRegister[] mRegArrayCommonCarrier;
        private Keysight.ModularInstruments.Core.Register.IRegister[] mRegsJtag;
        private Keysight.ModularInstruments.Core.Register.Buffer32[] mBuffersCommon;
        /// <summary>
        /// Typed views over entries of the common array, filled by InitializeRegisterAccessors;
        /// they stay null before it runs.
        /// </summary>
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonEventBF> mRegEvent;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonEventBF> mRegInterruptMask;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonEventBF> mRegIntMaskClr;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonEventBF> mRegIntMaskSet;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonCommandBF> mRegCommand;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonStatusBF> mRegStatus;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonStatusBF> mRegStatusTest;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonABusSmplPerBF> mRegABusSmplPer;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonABusCntrlBF> mRegABusCntrl;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonTrigThreshldBF> mRegTrigThrshHld1;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonTrigThreshldBF> mRegTrigThrshHld2;
        private Keysight.ModularInstruments.Core.Register.Reg32T<CommonTrigDirectionTermBF> mRegTrigDirTerm;
        protected Keysight.ModularInstruments.Core.Register.Reg32 mRegFlashLength;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonFlashCmdBF> mRegFlashCmd;
        protected Keysight.ModularInstruments.Core.Register.Reg32T<CommonVersionSlotBF> mRegVersionSlot;
 
        public abstract void ApplyCarrierRegs(Keysight.ModularInstruments.Core.Register.IRegDriver driver, bool bForceApply);
        public abstract void ApplyPlugInRegs(Keysight.ModularInstruments.Core.Register.IRegDriver driver, bool bForceApply);
        /// <summary>
        /// mModule is assigned before FpgaVersion is read because that property reads through the
        /// module. The placeholder dirty bits give every group a non-null dirty bit before any
        /// array is assigned; each array setter then swaps in the base manager's dirty bit for that
        /// group.
        /// </summary>
        protected CommonReg(string moduleName, ICoreModule module)
            : base() {
            mModuleName = moduleName;
            mModule = module;
            // FpgaVersion is virtual, so an override in a derived class runs here before that
            // class's constructor body has run.
            this.mFpgaVersion = this.FpgaVersion;
            this.RegArrayCommonDirtyBit = new DirtyBit();
            this.RegArrayCommonCarrierDirtyBit = new DirtyBit();
            this.RegArrayCarrierDirtyBit = new DirtyBit();
            this.RegArrayPlugInDirtyBit = new DirtyBit();
            this.RegArrayPlugIn64DirtyBit = new DirtyBit();
            this.RegArrayJtagDirtyBit = new DirtyBit();
        }
        /// <summary>
        /// Compares against the cached version. For example, with a cached version of 5, an
        /// argument of 5 returns true and an argument of 6 returns false.
        /// </summary>
        public bool CarrierFpgaVersionGTE(short version) {
            return mFpgaVersion >= version;
        }

        /// <summary>
        /// Indexes RegArrayCommon by the enum value and casts the entry to Reg32. It throws
        /// NullReferenceException if the common array has not been created yet, and
        /// InvalidCastException if that slot holds a register of another type.
        /// </summary>
        public Reg32 GetRegCommon(eCommonReg reg) {
            return (Reg32)(this.RegArrayCommon[(int)reg]);
        }

        public IRegister[] RegArrayCommon {
            get {
                return this.mRegArrayCommon;
            }
            // Registers the array with the base manager under GROUP_COMMON and then takes that
            // group's dirty bit, so the dirty bit returned later is the one the base manager
            // tracks for this group.
            protected set {
                base.AddGroup(GROUP_COMMON, value);
                this.mRegArrayCommon = value;
                this.RegArrayCommonDirtyBit = this.GetGroupDirtyBit(GROUP_COMMON);
            }
        }

        public IDirtyBit RegArrayCommonDirtyBit { get; private set; }

        public IRegister[] RegArrayCommonCarrier {
            get {
                return this.mRegArrayCommonCarrier;
            }
            // Same pattern as RegArrayCommon: add the group, take its dirty bit, store the array.
            // A null array is tolerated by the apply and refresh methods for this group.
            protected set {
                base.AddGroup(GROUP_COMMON_CARRIER, value);
                this.RegArrayCommonCarrierDirtyBit = this.GetGroupDirtyBit(GROUP_COMMON_CARRIER);
                this.mRegArrayCommonCarrier = value;
            }
        }

        public IDirtyBit RegArrayCommonCarrierDirtyBit { get; private set; }

        public IRegister[] RegArrayCarrier {
            get {
                return this.mRegArrayCarrier;
            }
            // Add the group, take its dirty bit, store the array. RefreshCarrierRegs skips a null
            // array, but ApplyCarrierRegs is left to derived classes.
            protected set {
                base.AddGroup(GROUP_CARRIER, value);
                this.RegArrayCarrierDirtyBit = this.GetGroupDirtyBit(GROUP_CARRIER);
                this.mRegArrayCarrier = value;
            }
        }

        public IDirtyBit RegArrayCarrierDirtyBit { get; private set; }

        public IRegister[] RegArrayPlugIn {
            get {
                return this.mRegArrayPlugIn;
            }
            // Add the group, take its dirty bit, store the array. RefreshPlugInRegs refreshes this
            // array without a null check, so it must be set before any plug-in refresh.
            protected set {
                base.AddGroup(GROUP_PLUGIN, value);
                this.RegArrayPlugInDirtyBit = this.GetGroupDirtyBit(GROUP_PLUGIN);
                this.mRegArrayPlugIn = value;
            }
        }

        public IDirtyBit RegArrayPlugInDirtyBit { get; private set; }

        public IRegister[] RegArrayPlugIn64 {
            get {
                return this.mRegArrayPlugIn64;
            }
            // Add the group, take its dirty bit, store the array. This group is optional:
            // RefreshPlugInRegs skips it when null.
            protected set {
                base.AddGroup(GROUP_PLUGIN64, value);
                this.RegArrayPlugIn64DirtyBit = this.GetGroupDirtyBit(GROUP_PLUGIN64);
                this.mRegArrayPlugIn64 = value;
            }
        }

        public IDirtyBit RegArrayPlugIn64DirtyBit { get; private set; }

        /// <summary>
        /// Indexes RegArrayJtag by the JtagReg value and casts the entry to Reg32, with the same
        /// null and cast failures as GetRegCommon.
        /// </summary>
        public Reg32 GetRegJtag(JtagReg reg) {
            return (Reg32)(this.RegArrayJtag[(int)reg]);
        }
 
        public IRegister[] RegArrayJtag {
            get {
                return this.mRegsJtag;
            }
            // Add the group, take its dirty bit, store the array. CreateRegisters sets it from the
            // JTAG definitions.
            protected set {
                base.AddGroup(GROUP_JTAG, value);
                this.RegArrayJtagDirtyBit = this.GetGroupDirtyBit(GROUP_JTAG);
                this.mRegsJtag = value;
            }
        }

        public IDirtyBit RegArrayJtagDirtyBit { get; private set; }

        public Buffer32 GetBufferCommon(ComCarrBuf buf) {
            return this.BuffersCommon[(int)buf];
        }

        public Buffer32[] BuffersCommon {
            get {
                return this.mBuffersCommon;
            }
            // The buffers are added as a group, but unlike the register arrays no dirty bit is
            // taken for them.
            protected set {
                base.AddGroup(GROUP_BUFFERS, value);
                this.mBuffersCommon = value;
            }
        }

        /// <summary>
        /// Shortcut into the common array for the IntGPIntPending entry; it has no typed wrapper.
        /// </summary>
        public Reg32 IntGPIntPending {
            get {
                return GetRegCommon(eCommonReg.IntGPIntPending);
            }
        }

        /// <summary>
        ///to be used in the Platform Ram functions to clear bits of
        ///dynamically sized platform-specific interrupt register types
        /// </summary>
        public static int ToInt_EventBF(CommonEventBF bf) {
            return (int)bf;
        }

        /// <summary>
        ///to be used in the Platform Ram functions to clear bits of
        ///dynamically sized platform-specific interrupt register types
        /// </summary>
        public static int ToInt_ErrorBF(CommonErrorBF bf) {
            return (int)bf;
        }

        /// <summary>
        /// Always throws. The accessors below call it when their backing field is null;
        /// InitializeRegisterAccessors assigns every one of those fields, so in this class a null
        /// field means the accessors have not been initialized or a derived class has cleared the
        /// field.
        /// </summary>
        private void ThrowDerivedRegException(string regName) {
            throw new Exception(String.Format("Reg Access Error for register '{0}': You can not use the eCommonReg class accessor method to access a common register with custom bit fields.  You must implement an accessor method in the 'ModuleName'Reg.cs file that  has a BitField type that includes the custom bit fields and use the  'new' operator to override the accessor method in the eCommonReg class", regName));
        }

        /// <summary>
        /// Checked accessor: throws through ThrowDerivedRegException instead of returning null.
        /// IntializeEventRegs depends on this accessor and on the other mask and event accessors
        /// below.
        /// </summary>
        public Reg32T<CommonEventBF> InterruptMask {
            get {
                if (this.mRegInterruptMask == null) {
                    this.ThrowDerivedRegException("InterruptMask");
                }
                return this.mRegInterruptMask;
            }
        }

        public Reg32T<CommonEventBF> InterruptMaskClr {
            get {
                if (this.mRegIntMaskClr == null) {
                    this.ThrowDerivedRegException("InterruptMaskClr");
                }
                return this.mRegIntMaskClr;
            }
        }

        public Reg32T<CommonEventBF> InterruptMaskSet {
            get {
                if (this.mRegIntMaskSet == null) {
                    this.ThrowDerivedRegException("InterruptMaskSet");
                }
                return this.mRegIntMaskSet;
            }
        }

        public Reg32T<CommonEventBF> Event {
            get {
                if (this.mRegEvent == null) {
                    this.ThrowDerivedRegException("Event");
                }
                return this.mRegEvent;
            }
        }

        /// <summary>
        /// Checked like the event accessors. UpdatePlugInRegistersFromHw reads the backing field
        /// mRegCommand directly and does not go through this check.
        /// </summary>
        public Reg32T<CommonCommandBF> Command {
            get {
                if (this.mRegCommand == null) {
                    this.ThrowDerivedRegException("Command");
                }
                return this.mRegCommand;
            }
        }

        /// <summary>
        /// Unlike the accessors above, this and the following accessors return their field
        /// unchecked, so they return null before InitializeRegisterAccessors runs.
        /// </summary>
        public Reg32T<CommonStatusBF> Status {
            get {
                return this.mRegStatus;
            }
        }

        public Reg32T<CommonStatusBF> StatusTest {
            get {
                return this.mRegStatusTest;
            }
        }

        public Reg32T<CommonABusSmplPerBF> ABusSmplPer {
            get {
                return this.mRegABusSmplPer;
            }
        }

        public Reg32T<CommonABusCntrlBF> ABusCntrl {
            get {
                return this.mRegABusCntrl;
            }
        }

        public Reg32T<CommonTrigThreshldBF> TrigThreshld1 {
            get {
                return this.mRegTrigThrshHld1;
            }
        }

        public Reg32T<CommonTrigThreshldBF> TrigThreshld2 {
            get {
                return this.mRegTrigThrshHld2;
            }
        }

        /// <summary>
        /// Trigger register wrappers. Trig1 and Trig2 get the analog trigger bit fields and Trig3
        /// to Trig10 the backplane trigger bit fields in CreateRegisters.
        /// </summary>
        public Reg32T<CommonTrigBF> Trig1 { get; protected set; }

        public Reg32T<CommonTrigBF> Trig2 { get; protected set; }

        public Reg32T<CommonTrigBF> Trig3 { get; protected set; }

        public Reg32T<CommonTrigBF> Trig4 { get; protected set; }

        public Reg32T<CommonTrigBF> Trig5 { get; protected set; }

        public Reg32T<CommonTrigBF> Trig6 { get; protected set; }

        public Reg32T<CommonTrigBF> Trig7 { get; protected set; }

        public Reg32T<CommonTrigBF> Trig8 { get; protected set; }

        public Reg32T<CommonTrigBF> Trig9 { get; protected set; }

        public Reg32T<CommonTrigBF> Trig10 { get; protected set; }

        public Reg32T<CommonTrigDirectionTermBF> TrigDirectionTerm {
            get {
                return this.mRegTrigDirTerm;
            }
        }

        /// <summary>
        /// Exposed as a plain Reg32, with no bit-field wrapper.
        /// </summary>
        public Reg32 FlashLength {
            get {
                return this.mRegFlashLength;
            }
        }

        public Reg32T<CommonFlashCmdBF> FlashCmd {
            get {
                return this.mRegFlashCmd;
            }
        }

        public Reg32T<CommonVersionSlotBF> VersionSlot {
            get {
                return this.mRegVersionSlot;
            }
        }

        /// <summary>
        /// Timer and Type are read straight from the common array on each access rather than
        /// cached.
        /// </summary>
        public Reg32 Timer {
            get {
                return (Reg32)this.RegArrayCommon[(int)eCommonReg.Timer];
            }
        }

        public Reg32 FpgaType {
            get {
                return (Reg32)this.RegArrayCommon[(int)eCommonReg.Type];
            }
        }

        /// <summary>
        /// Buffer accessors index BuffersCommon by ComCarrBuf value. A slot that CreateBuffers did
        /// not fill returns null.
        /// </summary>
        public Buffer32 FlashBuf {
            get {
                return this.BuffersCommon[(int)ComCarrBuf.FlashReadback];
            }
        }

        public Buffer32 SlugFlashBuf {
            get {
                return this.BuffersCommon[(int)ComCarrBuf.PlugInReadback];
            }
        }

        public Buffer32 FlashDmaBuf {
            get {
                return this.BuffersCommon[(int)ComCarrBuf.FlashDMA];
            }
        }

        public Buffer32 ABusBuf {
            get {
                return this.BuffersCommon[(int)ComCarrBuf.ABus];
            }
        }

        public Reg32T<CommonPluginFpgaVerBF> SlugFpgaVersion { get; protected set; }

        /// <summary>
        /// Writes 0 to the mask-set register, then -1 (all 32 bits set) followed by 0 to the
        /// mask-clear register, then -1 to the event register. These go through the checked
        /// accessors, so the method must run after InitializeRegisterAccessors;
        /// CreateCommonRegisters calls it last for that reason.
        /// </summary>
        protected virtual void IntializeEventRegs() {
            this.InterruptMaskSet.Write(0);
            this.InterruptMaskClr.Write(-1);
            this.InterruptMaskClr.Write(0);
            this.Event.Write(-1);
        }

        /// <summary>
        /// Applies the Timer and StatusTest registers one by one, because they are handled apart
        /// from the contiguous range applied in ApplyAllCommonReg.
        /// </summary>
        public void ApplyCommonReg(IRegDriver driver, bool bForceApply) {
            this.Timer.Apply(driver, bForceApply);
            this.StatusTest.Apply(driver, bForceApply);
        }

        public void ApplyAllCommonReg(IRegDriver driver, bool bForceApply) {
            this.ApplyCommonReg(driver, bForceApply);
            // Hands the module a sub-range of the common array, bounded by the indices of IntMask
            // and Command, to apply with the same driver and force flag.
            mModule.RegApply(driver, this.RegArrayCommon, (int)eCommonReg.IntMask, (int)eCommonReg.Command, bForceApply);

        }
        /// <summary>
        /// Convenience overload that uses the module's own register driver. ApplyAllRegs(bool)
        /// passes null instead of this driver.
        /// </summary>
        public void ApplyCarrierRegs(bool bForceApply) {
            this.ApplyCarrierRegs(mModule.RegDriver, bForceApply);
        }

        /// <summary>
        /// Applies the groups in a fixed order: common, then common-carrier, then carrier, then
        /// plug-in. Every step gets the same driver and force flag.
        /// </summary>
        public void ApplyAllRegs(IRegDriver driver, bool bForceApply) {
            this.ApplyAllCommonReg(driver, bForceApply);
            this.ApplyCommonCarrierRegs(driver, bForceApply);
            this.ApplyCarrierRegs(driver, bForceApply);
            this.ApplyPlugInRegs(driver, bForceApply);
        }

        public void ApplyAllRegs(bool bForceApply) {
            this.ApplyAllRegs(null, bForceApply);
        }

        /// <summary>
        /// The common-carrier group is optional, so a null array is skipped rather than passed to
        /// the module.
        /// </summary>
        public void ApplyCommonCarrierRegs(IRegDriver driver, bool bForceApply) {
            if (this.RegArrayCommonCarrier != null) {
                mModule.RegApply(driver, this.RegArrayCommonCarrier, bForceApply);
            }
        }

        /// <summary>
        /// Unlike the other refresh methods this has no null check, so it requires CreateRegisters
        /// to have built the common array.
        /// </summary>
        protected void RefreshCommonReg() {
            mModule.RegRefresh(this.RegArrayCommon);
        }

        public void RefreshCommonCarrierRegs() {
            if (this.RegArrayCommonCarrier != null) {
                mModule.RegRefresh(this.RegArrayCommonCarrier);
            }
        }

        public void RefreshCarrierRegs() {
            if (this.RegArrayCarrier != null) {
                mModule.RegRefresh(this.RegArrayCarrier);
            }
        }

        /// <summary>
        /// The default refresh also triggers a hardware shadow update before reading the plug-in
        /// registers.
        /// </summary>
        public void RefreshPlugInRegs() {
            RefreshPlugInRegs(true);
        }

        /// <summary>
        /// With updateFromHardware false, only the module refresh runs on the arrays and no command
        /// is written to the hardware. RegArrayPlugIn must be non-null; RegArrayPlugIn64 is skipped
        /// when null.
        /// </summary>
        public void RefreshPlugInRegs(bool updateFromHardware) {
            if (updateFromHardware) {
                this.UpdatePlugInRegistersFromHw();
            }
            mModule.RegRefresh(this.RegArrayPlugIn);
            if (this.RegArrayPlugIn64 != null) {
                mModule.RegRefresh(this.RegArrayPlugIn64);
            }
        }

        /// <summary>
        /// Refreshes common, common-carrier, carrier and then plug-in registers, the last with a
        /// hardware shadow update.
        /// </summary>
        public virtual void RefreshAllRegs() {
            this.RefreshCommonReg();
            this.RefreshCommonCarrierRegs();
            this.RefreshCarrierRegs();
            this.RefreshPlugInRegs();
        }

        /// <summary>
        /// Passing false skips both the plug-in refresh and its hardware shadow update; the other
        /// three groups refresh as in the parameterless overload.
        /// </summary>
        public virtual void RefreshAllRegs(bool includePlugIn) {
            this.RefreshCommonReg();
            this.RefreshCommonCarrierRegs();
            this.RefreshCarrierRegs();
            if (includePlugIn) {
                this.RefreshPlugInRegs();
            }
        }

        /// <summary>
        /// Always forces the apply, over the JTAG array range bounded by JtagWr_DataShift and
        /// JtagCmd, without passing a driver.
        /// </summary>
        public void ApplyJtagRegs() {
            mModule.RegApply(this.RegArrayJtag, (int)JtagReg.JtagWr_DataShift, (int)JtagReg.JtagCmd, true);
        }

 
        /// <summary>
        /// Asks the hardware to refresh the plug-in shadow registers and waits until the busy bit
        /// clears. Command registers without a SlugRegRead field make this a no-op. It reads
        /// mRegCommand and mRegStatus directly, so both must have been created by
        /// InitializeRegisterAccessors first.
        /// </summary>
        protected virtual void UpdatePlugInRegistersFromHw() {
            IBitField registerReadBf = this.mRegCommand.Field(CommonCommandBF.SlugRegRead);
            const double FailureTime = 0.5;

            // if no register read is necessary for this hardware, just return.
            if (registerReadBf == null) {
                return;
            }

            // perform the shadow register update and wait for the busy bit to clear.
            registerReadBf.Write(1);
            // MarkTime starts the interval that ElapsedTime measures, so it must come right before
            // the polling loop. Thread.Sleep(0) gives up the rest of the time slice between reads
            // without adding a fixed delay.
            IBitField busyBf = this.mRegStatus.Field(CommonStatusBF.SlugShadowBusy);
            HiPerfTimer.MarkTime();
            while (busyBf.Read() == 1) {
                Thread.Sleep(0);
                // Once the elapsed time passes FailureTime while the busy bit is still 1, the wait
                // ends with a ModuleCommunicationException instead of looping forever.
                if (HiPerfTimer.ElapsedTime() > FailureTime) {
                    throw new ModuleCommunicationException("PXIe module communications error: Register read failure.\n\r" +
                        "RFShadow registers failed to update  from Plug-in after .5 seconds.\n\r");
                }
            }
        }
 
        /// <summary>
        /// Defaults the address space to UMB; use the internal overload for another space, as
        /// CreateBuffers does for the flash DMA buffer.
        /// </summary>
        protected Buffer32 CreateBuffer(Type enumType, int enumIndex, int startAddr, int size) {
            return this.CreateBuffer(enumType, enumIndex, startAddr, size, AddressSpace.UMB);
        }

        /// <summary>
        /// The buffer name comes from the enum member at enumIndex plus the module name, and the
        /// buffer is bound to the module's current register driver.
        /// </summary>
        internal Buffer32 CreateBuffer(Type enumType, int enumIndex, int startAddr, int size, AddressSpace bar) {
            string buffName = RegFactory.NameCreator(enumType, enumIndex, mModuleName, "Buffer", false);
            return new Buffer32(buffName, bar, startAddr, size, mModule.RegDriver);
        }

        /// <summary>
        /// Variant for buffers with no enum member, naming the buffer from a free string combined
        /// with the module name.
        /// </summary>
        protected Buffer32 CreateBuffer(string bufferName, int startAddr, int size, AddressSpace bar) {
            string buffName = RegFactory.NameCreator(bufferName, mModuleName, string.Empty, false);
            return new Buffer32(buffName, bar, startAddr, size, mModule.RegDriver);
        }

        /// <summary>
        /// The array is sized to the number of ComCarrBuf values. Entries for values not assigned
        /// below stay null. Sizes are in Buffer32 units: ABus takes 0x2000 (8192) starting at
        /// 0x2000, and FlashDMA takes 0x01000000 (16,777,216) at offset 0 in BAR4.
        /// </summary>
        protected virtual void CreateBuffers() {
            Array buffers = Enum.GetValues(typeof(ComCarrBuf));
            Buffer32[] buffArray = new Buffer32[buffers.Length];

            Type buffEnumType = typeof(ComCarrBuf);

            buffArray[0] = this.CreateBuffer(buffEnumType, (int)ComCarrBuf.SlugFlash, 0x800, 0x400); 
            buffArray[1] = this.CreateBuffer(buffEnumType, (int)ComCarrBuf.FlashReadback, 0x1000, 0x800);            
            buffArray[(int)ComCarrBuf.ABus] = this.CreateBuffer(buffEnumType, (int)ComCarrBuf.ABus, 0x2000, 0x2000);
            buffArray[(int)ComCarrBuf.FlashDMA] = this.CreateBuffer(buffEnumType, (int)ComCarrBuf.FlashDMA, 0, 0x01000000, AddressSpace.BAR4);

            // Assigned last, so the whole array is registered with the base manager as one group.
            this.BuffersCommon = buffArray;
        }

        /// <summary>
        /// Null slots in the array are skipped, so arrays with unused enum positions can be
        /// verified.
        /// </summary>
        protected void VerifyBitFields(IRegister[] regArray) {
            foreach (IRegister reg in regArray) {
                if (reg != null) {
                    reg.VerifyBitFields();
                }
            }
        }
        /// <summary>
        /// Builds the common and JTAG registers and their bit fields, then the typed accessors. A
        /// null enum type falls back to the Common* enum, and a null definition array falls back to
        /// the matching CommonRegDefs default. The returned definitions let a derived class reuse
        /// them.
        /// </summary>
        protected virtual CommonRegDefs CreateRegisters(Type TEventBFenum,  BitFieldDefBase[] BFDefs_Event,
                                                        Type TStatusBFenum, BitFieldDefBase[] BFDefs_Status,
                                                        Type TCmdBFenum,    BitFieldDefBase[] BFDefs_Command,
                                                        Type TTrigBFenum,   BitFieldDefBase[] BFDefs_Trig,
                                                        Type TTrigPxiBFenum, BitFieldDefBase[] BFDefs_TrigPxi,
                                                        Type TVersionSlotBFenum, BitFieldDefBase[] BFDefs_VersionSlot,
                                                        CommonRegAddr[] commonRegAddr) {

            IRegDriver driver = mModule.RegDriver;

            RegFactory rf = new RegFactory(mModule, Reg32.ConstructReg);

            if (TEventBFenum == null) {
                TEventBFenum = typeof(CommonEventBF);
            }
            if (TStatusBFenum == null) {
                TStatusBFenum = typeof(CommonStatusBF);
            }
            if (TCmdBFenum == null) {
                TCmdBFenum = typeof(CommonCommandBF);
            }
            if (TTrigBFenum == null) {
                TTrigBFenum = typeof(CommonTrigBF);
            }
            if (TTrigPxiBFenum == null) {
                TTrigPxiBFenum = typeof(CommonTrigBF);
            }
            if (TVersionSlotBFenum == null) {
                TVersionSlotBFenum = typeof(CommonVersionSlotBF);
            }

            // The version/slot enum is not passed here; it is only used below to decide whether
            // the default version/slot definitions may be used.
            CommonRegDefs commonRegDefs = new CommonRegDefs(TEventBFenum, TStatusBFenum, TCmdBFenum, TTrigBFenum, TTrigPxiBFenum, commonRegAddr);

            if (BFDefs_Event == null) {
                BFDefs_Event = commonRegDefs.BFdefs_Event;
            }
            if (BFDefs_Status == null) {
                BFDefs_Status = commonRegDefs.BFdefs_Status;
            }
            if (BFDefs_Command == null) {
                BFDefs_Command = commonRegDefs.BFdefs_Command;
            }
            // The default trigger definitions describe CommonTrigBF, so a caller with a custom
            // trigger enum must supply its own definitions. Otherwise this throws, for example
            // when TTrigBFenum is custom and BFDefs_Trig is null.
            if (BFDefs_Trig == null) {
                if (TTrigBFenum == typeof(CommonTrigBF)) {
                    BFDefs_Trig = commonRegDefs.BFDefsAnalogTrigger;
                } else {
                    throw new InternalApplicationException("unexpected trigger configuration.");
                }
            }
            if (BFDefs_TrigPxi == null)                {
                if (TTrigPxiBFenum == typeof(CommonTrigBF)) {
                    BFDefs_TrigPxi = commonRegDefs.BFDefsBackplaneTrigger;
                } else {
                    throw new InternalApplicationException("unexpected trigger configuration.");
                }
            }
            // Same rule as for the triggers, but the failure is an ApplicationException rather
            // than an InternalApplicationException.
            if (BFDefs_VersionSlot == null)
            {
                if (TVersionSlotBFenum == typeof(CommonVersionSlotBF))
                {
                    BFDefs_VersionSlot = commonRegDefs.BFdefs_VersionSlot;
                }
                else
                {
                    throw new ApplicationException("unexpected version/slot configuration");
                }
            }

            // Assigning through the property registers the array as the GROUP_COMMON group before
            // any bit fields are added.
            RegArrayCommon = rf.CreateRegArray(commonRegDefs.RegDefs_Common, typeof(eCommonReg), driver, mModuleName);
            // The shared common/carrier definitions go over the whole array first; the
            // per-register definitions below add fields to single entries.
            rf.CreateBitFields(commonRegDefs.BFdefs_ComCarr,
                    RegArrayCommon, mModuleName, string.Empty);

            // analog triggers                  
            rf.CreateBitFields(BFDefs_Trig, this.GetRegCommon(eCommonReg.Trig1), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_Trig, this.GetRegCommon(eCommonReg.Trig2), mModuleName, string.Empty);

            // pxi backplane triggers            
            rf.CreateBitFields(BFDefs_TrigPxi, this.GetRegCommon(eCommonReg.Trig3), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_TrigPxi, this.GetRegCommon(eCommonReg.Trig4), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_TrigPxi, this.GetRegCommon(eCommonReg.Trig5), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_TrigPxi, this.GetRegCommon(eCommonReg.Trig6), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_TrigPxi, this.GetRegCommon(eCommonReg.Trig7), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_TrigPxi, this.GetRegCommon(eCommonReg.Trig8), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_TrigPxi, this.GetRegCommon(eCommonReg.Trig9), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_TrigPxi, this.GetRegCommon(eCommonReg.Trig10), mModuleName, string.Empty);
                      
            
            rf.CreateBitFields(BFDefs_VersionSlot, GetRegCommon(eCommonReg.VersionSlot), mModuleName, string.Empty);
            // One event definition set is applied to all five event-style registers (Event,
            // IntMask, IntMaskSet, IntMaskClr, IntEvent), so their bit layouts match.
            rf.CreateBitFields(BFDefs_Event, this.GetRegCommon(eCommonReg.Event), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_Event, this.GetRegCommon(eCommonReg.IntMask), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_Event, this.GetRegCommon(eCommonReg.IntMaskSet), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_Event, this.GetRegCommon(eCommonReg.IntMaskClr), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_Event, this.GetRegCommon(eCommonReg.IntEvent), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_Command, this.GetRegCommon(eCommonReg.Command), mModuleName, string.Empty);
            rf.CreateBitFields(BFDefs_Status, this.GetRegCommon(eCommonReg.Status), mModuleName, string.Empty);
            
            // Checks the bit fields of every common register once all definitions have been
            // applied.
            this.VerifyBitFields(this.RegArrayCommon);


            this.RegArrayJtag = rf.CreateRegArray(commonRegDefs.RegDefs_JTAG, typeof(JtagReg), driver, mModuleName);
            rf.CreateBitFields(commonRegDefs.BFdefs_JTag, this.RegArrayJtag, mModuleName, string.Empty);
            this.VerifyBitFields(this.RegArrayJtag);

            // Must come after the bit fields are created, because the accessors compare each
            // register's BFType with the common enum types.
            this.InitializeRegisterAccessors();

            return commonRegDefs;
        }

        /// <summary>
        /// Wraps entries of the common array in typed accessors. For each family, the second
        /// constructor argument is true when the register's bit-field type differs from the common
        /// enum, for example when a derived class passed its own command enum to CreateRegisters.
        /// </summary>
        protected void InitializeRegisterAccessors() {
            // Check to see if these have custom bitfields. treat as generic control code version if they do.

            bool retCommon;
            retCommon = (typeof(CommonCommandBF) == (this.GetRegCommon(eCommonReg.Command)).BFType);
            this.mRegCommand = new Reg32T<CommonCommandBF>(
                this.GetRegCommon(eCommonReg.Command), !retCommon);

            // The IntMaskClr check also decides the flag for IntMaskSet, IntMask and Event, which
            // all received the same event definitions.
            retCommon = (typeof(CommonEventBF) == (this.GetRegCommon(eCommonReg.IntMaskClr)).BFType);

            this.mRegIntMaskClr =
                new Reg32T<CommonEventBF>(
                    this.GetRegCommon(eCommonReg.IntMaskClr), !retCommon);

            this.mRegIntMaskSet =
                new Reg32T<CommonEventBF>(
                    this.GetRegCommon(eCommonReg.IntMaskSet), !retCommon);

            this.mRegInterruptMask =
                new Reg32T<CommonEventBF>(
                    this.GetRegCommon(eCommonReg.IntMask), !retCommon);

            this.mRegEvent =
                new Reg32T<CommonEventBF>(
                    this.GetRegCommon(eCommonReg.Event), !retCommon);

            // The Status check also decides the flag for StatusTest.
            retCommon = (typeof(CommonStatusBF) == (this.GetRegCommon(eCommonReg.Status)).BFType);

            this.mRegStatus =
                new Reg32T<CommonStatusBF>(
                    this.GetRegCommon(eCommonReg.Status), !retCommon);

            this.mRegStatusTest =
                new Reg32T<CommonStatusBF>(
                    this.GetRegCommon(eCommonReg.StatusTest), !retCommon);

            // These registers have no custom enum option in CreateRegisters, so they are wrapped
            // without the flag.
            this.mRegABusSmplPer = new Reg32T<CommonABusSmplPerBF>(
                this.GetRegCommon(eCommonReg.ABusSmplPer));

            this.mRegABusCntrl = new Reg32T<CommonABusCntrlBF>(
                this.GetRegCommon(eCommonReg.ABusCntrl));

            this.mRegTrigThrshHld1 = new Reg32T<CommonTrigThreshldBF>(
                 this.GetRegCommon(eCommonReg.Trig1Threshold));

            this.mRegTrigThrshHld2 = new Reg32T<CommonTrigThreshldBF>(
                 this.GetRegCommon(eCommonReg.Trig2Threshold));

            // Trig1 decides for the analog pair Trig1 and Trig2, and Trig3 decides below for the
            // backplane group Trig3 to Trig10, matching how their definitions were applied.
            retCommon = (typeof(CommonTrigBF) == (this.GetRegCommon(eCommonReg.Trig1)).BFType);

            this.Trig1 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig1), !retCommon);

            this.Trig2 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig2), !retCommon);

            retCommon = (typeof(CommonTrigBF) == (this.GetRegCommon(eCommonReg.Trig3)).BFType);
            this.Trig3 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig3), !retCommon);
            this.Trig4 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig4), !retCommon);
            this.Trig5 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig5), !retCommon);
            this.Trig6 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig6), !retCommon);
            this.Trig7 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig7), !retCommon);
            this.Trig8 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig8), !retCommon);
            this.Trig9 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig9), !retCommon);
            this.Trig10 = new Reg32T<CommonTrigBF>(
                this.GetRegCommon(eCommonReg.Trig10), !retCommon);

            this.mRegTrigDirTerm = new Reg32T<CommonTrigDirectionTermBF>(
                this.GetRegCommon(eCommonReg.TrigDirectionTerm));

            this.mRegFlashLength = this.GetRegCommon(eCommonReg.FlashLength);

            this.mRegFlashCmd = new Reg32T<CommonFlashCmdBF>(
                this.GetRegCommon(eCommonReg.FlashCmd));

            this.mRegVersionSlot = new Reg32T<CommonVersionSlotBF>(
                this.GetRegCommon(eCommonReg.VersionSlot));
        }

        /// <summary>
        /// Takes the upper 16 bits of the 32-bit value at BAR0 offset 0x430; for example, a read of
        /// 0x00050012 gives 5. Overrides are called from the constructor.
        /// </summary>
        protected virtual int FpgaVersion {
            get {
                return this.mModule.ReadOffsetBAR0(0x430) >> 16;
            }
        }

        /// <summary>
        /// Main entry for derived classes. Its steps must keep this order: buffers first, then
        /// registers, bit fields and accessors, and only then the event initialization that needs
        /// those accessors.
        /// </summary>
        protected CommonRegDefs CreateCommonRegisters(Type TErrorBFenum, BitFieldDefBase[] BFDefs_Error,
                                                     Type TEventBFenum, BitFieldDefBase[] BFDefs_Event,
                                                     Type TStatusBFenum, BitFieldDefBase[] BFDefs_Status,
                                                     Type TCmdBFenum, BitFieldDefBase[] BFDefs_Cmd,
                                                     Type TTrigBFenum, BitFieldDefBase[] BFDefs_Trig,
                                                     Type TTrigPxiBFenum, BitFieldDefBase[] BFDefs_TrigPxi,
                           Type TVersionSlotBFenum, BitFieldDefBase[] BFDefs_VersionSlot,
                                                      CommonRegAddr[] commonRegAddr) {

            CreateBuffers();
            CommonRegDefs commonRegDefs = CreateRegisters(TEventBFenum, BFDefs_Event,
                                                        TStatusBFenum, BFDefs_Status,
                                                        TCmdBFenum, BFDefs_Cmd,
                                                        TTrigBFenum, BFDefs_Trig,
                                                          TTrigPxiBFenum, BFDefs_TrigPxi,
                                                          TVersionSlotBFenum, BFDefs_VersionSlot,
                                                        commonRegAddr);
            IntializeEventRegs();
            return commonRegDefs;
        }

        /// <summary>
        /// Releases all resources being used by this instance.
        /// </summary>
        public void Dispose() {
            // Only drops the module reference. Afterwards, any method that goes through mModule
            // throws NullReferenceException.
            this.mModule = null;
        }
    }
}
