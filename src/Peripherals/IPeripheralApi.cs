namespace Keysight.ModularInstruments.Core.Peripherals
{
    /// <summary>
    /// A built-in peripheral of a module, reached by name and by register offset.
    /// </summary>
    public interface IPeripheralApi
    {
        /// <summary>
        /// Gets the peripheral name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Initializes the peripheral; IsPowerOn tells whether this is the power-on initialization.
        /// </summary>
        void Initialize(bool IsPowerOn);

        /// <summary>
        /// Initializes the peripheral (not at power-on).
        /// </summary>
        void Initialize();

        /// <summary>
        /// Gets whether the peripheral is initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Tests the peripheral.
        /// </summary>
        /// <param name="Description">Describes the result.</param>
        /// <returns>true if the test passed.</returns>
        bool Test(out string Description);

        /// <summary>
        /// Reads the register at Offset.
        /// </summary>
        int Read(int Offset);

        /// <summary>
        /// Writes Value to the register at Offset.
        /// </summary>
        void Write(int Offset, int Value);
    }
}
