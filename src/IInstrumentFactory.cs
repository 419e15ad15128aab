namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Creates instruments and finds created ones by unique id.
    /// </summary>
    public interface IInstrumentFactory
    {
        /// <summary>Creates an instrument on a resource.</summary>
        IInstrument Create(string Resource, bool Simulated, string Options);

        /// <summary>Finds an instrument by its unique id; null if unknown.</summary>
        IInstrument Find(int UniqueId);
    }
}
