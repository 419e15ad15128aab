/*
 * Keeps a 64-bit status register whose bits are set, cleared and tested under one lock, logging
 * each change at Fine level. Each enum overload turns its argument into a mask through BitsToMask
 * and calls the long overload, and Reset clears every bit.
 */
using Keysight.ModularInstruments.Core.Utility.Log;
using System;

namespace Keysight.ModularInstruments.Core.Status
{
    public class CoreStatusEvents : IStatusEvents
    {
        protected readonly object mRegisterLock = new object();
        protected ILogger mLogger = LogManager.RootLogger;

        public void Reset()
        {
            // A mask of -1 has all bits set, so ~Mask is 0 and the register becomes 0.
            ClearStatusEvent(-1);
            if (this.mLogger.IsLoggingEnabledFor(LogLevel.Fine))
            {
                this.mLogger.LogAppend(
                            new LoggingEvent(
                            LogLevel.Fine,
                            string.Format("Status event bits are cleared register = 0x{0:x}", StatusEventRegister)
                            )
                        );
            }
        }


        public void ClearStatusEvent(long Mask)
        {
            lock (mRegisterLock)
            {
                // Clears only the bits in Mask: a register of 0x7 with a mask of 0x2 gives 0x5.
                this.StatusEventRegister &= ~Mask;
            }
            if (this.mLogger.IsLoggingEnabledFor(LogLevel.Fine))
            {
                this.mLogger.LogAppend(
                            new LoggingEvent(
                            LogLevel.Fine,
                            string.Format("Clear Event 0x{0:x}, register = 0x{1:x}",
                                        Mask, StatusEventRegister)
                            )
                        );
            }
        }

        public void ClearStatusEvent(Enum Bits)
        {
            this.ClearStatusEvent(this.BitsToMask(Bits));
        }

        public void SetStatusEvent(long Mask)
        {
            lock (mRegisterLock)
            {
                // ORs the mask in, so bits that are already set stay set.
                this.StatusEventRegister |= Mask;
                if (this.mLogger.IsLoggingEnabledFor(LogLevel.Fine))
                {
                    this.mLogger.LogAppend(
                                new LoggingEvent(
                                LogLevel.Fine,
                                string.Format("Set Event 0x{0:x}, register = 0x{1:x}",
                                            Mask, StatusEventRegister)
                                )
                            );
                }
            }
        }

        public void SetStatusEvent(Enum Bits)
        {
            this.SetStatusEvent(this.BitsToMask(Bits));
        }

        public bool GetStatusEventState(long Mask)
        {
            lock (mRegisterLock)
            {
                if (this.mLogger.IsLoggingEnabledFor(LogLevel.Fine))
                {
                    this.mLogger.LogAppend(
                                new LoggingEvent(
                                LogLevel.Fine,
                                string.Format("Get Event 0x{0:x}, register = 0x{1:x}",
                                            Mask, StatusEventRegister)
                                )
                            );
                }
                // True when any masked bit is set: a register of 0x5 and a mask of 0x6 give 0x4,
                // so the result is true; a mask of 0 always gives false.
                return ((this.StatusEventRegister & Mask) != 0);
            }
        }

        public bool GetStatusEventState(Enum Bits)
        {
            return this.GetStatusEventState(this.BitsToMask(Bits));
        }

        public long StatusEventRegister { get; set; }

        /// <summary>
        /// The enum's numeric value is the mask, so a flags value of 0x10 | 0x20 becomes 0x30;
        /// subclasses may map bits differently.
        /// </summary>
        protected virtual long BitsToMask(Enum Bits)
        {
            return Convert.ToInt64(Bits);
        }
    }
}
