namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>Register Type</summary>
    [System.Flags]
    public enum RegType : short // Bit Flags
    {
        /// <summary>Register is Read/Write</summary>
        RW = 1,

        /// <summary>Register is Read-Only</summary>
        RO = 2,

        /// <summary>Register is Write-Only</summary>
        WO = 4,

        /// <summary>Register is for Feldspar bus</summary>
        Feldspar = 8,

        /// <summary>Register is a command</summary>
        Cmd = 16,

        /// <summary>Register is related to Firmware download</summary>
        Flash = 32,

        /// <summary>Register is related to event queueing</summary>
        Event = 64,

        /// <summary>Register is interrupt-enabled.</summary>
        Int = 128,

        /// <summary>Register can contain either read-only(status) or write-only(trigger) fields.</summary>
        VolatileRw = 256,

        /// <summary>Register is a memory buffer.</summary>
        Buffer = 512,

        /// <summary>Register(field) value should not be filtered on base of an invalid value</summary>
        NoValueFilter = 1024,

        /// <summary>Register Field is treated like an invalid value.</summary>
        NoValue = 2048,

        /// <summary>Register should not be forced to be dirty to be written to the ModuleRegCache</summary>
        NoForce = 4096,

        /// <summary>Initialize Register at Creation</summary>
        InitializeAtCreation = 8192,

        /// <summary>64-bit register; without this flag a register is moved as one 32-bit word.</summary>
        Size64 = 16384,
        /// <summary>32-bit Read/Write register</summary>
        RW32 = RW,
        /// <summary>32-bit Read-Only register</summary>
        RO32 = RO,
        /// <summary>32-bit Write-Only register</summary>
        WO32 = WO,
        /// <summary>Write-Only register</summary>
        Write = WO,
        /// <summary>16-bit Read/Write register, moved as a 32-bit word</summary>
        RW16 = RW,
        /// <summary>16-bit Read-Only register, moved as a 32-bit word</summary>
        RO16 = RO,
        /// <summary>16-bit Write-Only register, moved as a 32-bit word</summary>
        WO16 = WO,
        /// <summary>Read-Only register of two 16-bit halves, moved as one 32-bit word</summary>
        RO16Split = RO,
        /// <summary>64-bit Read-Only register</summary>
        RO64 = RO | Size64,
        /// <summary>16-bit Write-Only set/clear register: a write sets or clears bits, so a forced Apply does not rewrite it.</summary>
        WO16SetClr = WO | NoForce,
    }
}
