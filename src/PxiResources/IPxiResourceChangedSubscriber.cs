namespace Keysight.ModularInstruments.Core.PxiResources
{
    /// <summary>
    /// A module that the PXI resource broker notifies when a resource it produces or consumes is
    /// connected or disconnected.
    /// </summary>
    public interface IPxiResourceChangedSubscriber
    {
        /// <summary>
        /// Gets the resource id the broker matches against producers and consumers.
        /// </summary>
        string PxiResourceID { get; }

        /// <summary>
        /// Called by the broker for each change that concerns this module.
        /// </summary>
        void OnPxiResourceChanged(PxiResourceChangedEventArgs args);
    }
}
