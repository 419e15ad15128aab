using Keysight.ModularInstruments.Core.Secure;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// One hardware module: its place in the chassis, its service interface, secure settings and
    /// module events.
    /// </summary>
    public interface IModule : IInstrument
    {
        /// <summary>Instance id among modules of the same type.</summary>
        int InstanceId { get; }

        /// <summary>Whether the module is hidden from the instrument's listings.</summary>
        bool IsHidden { get; set; }

        /// <summary>Slot number.</summary>
        int Slot { get; }

        /// <summary>Chassis number.</summary>
        int Chassis { get; }

        /// <summary>The module service interface.</summary>
        IModuleService Service { get; }

        /// <summary>Secure (license) settings.</summary>
        ISecureSettings SecureSettings { get; }

        /// <summary>The hardware resource object.</summary>
        object HardwareResources { get; }

        /// <summary>Basic initialization of the module.</summary>
        void Initialize();

        /// <summary>Hardware initialization of the module.</summary>
        void InitializeHardware();

        /// <summary>Events the module supports.</summary>
        ModuleEvent[] SupportedEvents { get; }

        /// <summary>Generates an event after a delay.</summary>
        void GenerateEvent(ModuleEvent which, double delay);

        /// <summary>Whether the event is unmasked.</summary>
        bool GetEventMaskEnabled(ModuleEvent which);

        /// <summary>Masks or unmasks the event.</summary>
        void SetEventMaskEnabled(ModuleEvent which, bool enabled);

        /// <summary>Clears the event.</summary>
        void ClearEvent(ModuleEvent which);

        /// <summary>Waits for the event; false on timeout.</summary>
        bool WaitForEvent(ModuleEvent which, int timeoutMillis);
    }
}
