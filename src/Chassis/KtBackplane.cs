/*
 * Wraps an I/O session as a chassis backplane, accepting it only when the session reports a
 * supported manufacturer and model. The constructor reads the manufacturer and model attributes
 * and rejects the session if either fails to match. It then reads the chassis number and keeps the
 * session, and every other method forwards directly to that session.
 */
namespace Keysight.ModularInstruments.Core.Chassis
{
    using System;
    using System.Collections.Generic;
    using Keysight.ModularInstruments.Common.IO;

    public class KtBackplane : IBackplane
    {
        /// <summary>
        /// Session attribute identifiers passed to GetSessionAttribute.
        /// </summary>
        private const int kManufacturerNameAttribute = -1073807246;
        private const int kModelNameAttribute = -1073807241;
        private const int kChassisAttribute = 1073676806;

        private readonly ISession mSession;

        public KtBackplane(ISession session)
        {
            // Matching is by substring with String.Contains, which is case-sensitive, so a
            // manufacturer reported as "Agilent Technologies" passes but "agilent" does not.
            var expectedManufacturers = new List<string>();
            expectedManufacturers.Add("Keysight");
            expectedManufacturers.Add("Agilent");

            var expectedModels = new List<string> { "M9018", "M9019" };

            int chassis;
            string mfgAttr;
            string modelAttr;
            session.GetSessionAttribute(kManufacturerNameAttribute, out mfgAttr);
            Manufacturer = mfgAttr;
            session.GetSessionAttribute(kModelNameAttribute, out modelAttr);
            Model = modelAttr;

            // isModelMatch is reused for both loops; the session is accepted only when both the
            // manufacturer loop and the model loop find a match.
            var isMatch = true;
            var isModelMatch = false;
            foreach (var mfg in expectedManufacturers)
            {
                if (Manufacturer.Contains(mfg))
                {
                    isModelMatch = true;
                    break;
                }
            }

            isMatch &= isModelMatch;

            isModelMatch = false;
            foreach (var model in expectedModels)
            {
                if (Model.Contains(model))
                {
                    isModelMatch = true;
                    break;
                }
            }

            isMatch &= isModelMatch;

            // On rejection the chassis attribute is never read and the session is not stored.
            if (!isMatch)
            {
                    throw new NotSupportedException(string.Format("The {0} {1} is not supported as a chassis backplane", Manufacturer, Model));
            }

            session.GetSessionAttribute(kChassisAttribute, out chassis);
            this.Chassis = chassis;
            mSession = session;
        }

        public string Manufacturer { get; private set; }

        public string Model { get; private set; }

        public int Chassis { get; private set; }

        /// <summary>
        /// Closes the underlying session; the trigger methods below forward to it unchanged.
        /// </summary>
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
