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
    }
}
