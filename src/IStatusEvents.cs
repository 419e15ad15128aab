using System;

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// A status event register: bits set by events, tested and cleared by mask or by enum value.
    /// </summary>
    public interface IStatusEvents
    {
        /// <summary>
        /// Clears every bit.
        /// </summary>
        void Reset();

        /// <summary>
        /// Sets the bits of Mask.
        /// </summary>
        void SetStatusEvent(long Mask);

        /// <summary>
        /// Sets the bits of an enum value.
        /// </summary>
        void SetStatusEvent(Enum Bits);

        /// <summary>
        /// Clears the bits of Mask.
        /// </summary>
        void ClearStatusEvent(long Mask);

        /// <summary>
        /// Clears the bits of an enum value.
        /// </summary>
        void ClearStatusEvent(Enum Bits);

        /// <summary>
        /// Gets whether any bit of Mask is set.
        /// </summary>
        bool GetStatusEventState(long Mask);

        /// <summary>
        /// Gets whether any bit of an enum value is set.
        /// </summary>
        bool GetStatusEventState(Enum Bits);

        /// <summary>
        /// Gets or sets the whole register.
        /// </summary>
        long StatusEventRegister { get; set; }
    }
}
