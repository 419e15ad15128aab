namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// The backplane of a PXI chassis: identity and PXI trigger line routing and reservation.
    /// </summary>
    public interface IBackplane
    {
        /// <summary>Maker of the chassis.</summary>
        string Manufacturer { get; }

        /// <summary>Model of the chassis.</summary>
        string Model { get; }

        /// <summary>Chassis number.</summary>
        int Chassis { get; }

        /// <summary>Closes the session to the backplane.</summary>
        void Close();

        /// <summary>Routes trigger line trigSrc of bus segment srcTrigSegment to line trigDest of segment destTrigSegment.</summary>
        void MapTrigger(short srcTrigSegment, short trigSrc, short destTrigSegment, short trigDest);

        /// <summary>Removes a trigger route.</summary>
        void UnmapTrigger(short trigSrc, short trigDest);

        /// <summary>Reserves cnt trigger lines; failureIndex is the first that failed, or -1.</summary>
        void PxiReserveTriggers(short cnt, short[] trigBuses, short[] trigLines, out short failureIndex);
    }
}
