/*
 * Pairs a bus segment with a range of slots.
 */
namespace Keysight.ModularInstruments.Core.PxiResources
{
    internal class BusSegmentation
    {
        public BusSegmentation(PxiBusSegments segment, int start, int end)
        {
            Segment = segment;
            StartSlot = start;
            EndSlot = end;
        }

        public PxiBusSegments Segment { get; set; }

        public int StartSlot { get; set; }

        public int EndSlot { get; set; }

        /// <summary>
        /// Both bounds count as inside, so slots 3 to 5 serve 3, 4 and 5. A StartSlot above EndSlot
        /// serves no slot.
        /// </summary>
        public bool Serves(int slot)
        {
            return StartSlot <= slot && slot <= EndSlot;
        }
    }
}
