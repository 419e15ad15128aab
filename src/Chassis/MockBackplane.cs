namespace Keysight.ModularInstruments.Core.Chassis
{
    using Keysight.ModularInstruments.Common.IO;

    /// <summary>
    /// A mock backplane implementation that performs not I/O against a physical PXI chassis.
    /// The backplane has a Manufacturer and Model property that are hard coded as "Keysight" (mfg) and "Mock-Chassis" (Model) respectively.
    /// </summary>
    public class MockBackplane : IBackplane
    {
        private readonly ISession mSession;

        public MockBackplane(ISession session)
        {
            mSession = session;
        }

        public string Manufacturer
        {
            get { return "Keysight"; }
        }

        public string Model
        {
            get { return "Mock-Chassis"; }
        }

        public int Chassis
        {
            // Always reports chassis 1.
            get { return 1; }
        }

        public void Close()
        {
            mSession.Close();
        }

        public void MapTrigger(short srcTrigSegment, short trigSrc, short destTrigSegment, short trigDest)
        {
            mSession.MapTrigger(srcTrigSegment, trigSrc, destTrigSegment, trigDest);
        }

        public void UnmapTrigger(short trigSrc, short trigDest)
        {
            mSession.UnmapTrigger(trigSrc, trigDest);
        }

        public void PxiReserveTriggers(short cnt, short[] trigBuses, short[] trigLines, out short failureIndex)
        {
            mSession.PxiReserveTriggers(cnt, trigBuses, trigLines, out failureIndex);
        }
    }
}
