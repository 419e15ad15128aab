using System;

namespace Keysight.ModularInstruments.Core.Events
{
    /// <summary>
    /// An implementation of the hardware event arguments.
    /// </summary>
    public class CoreHardwareEventArgs : IHardwareEventArgs
    {
        /// <summary>
        /// Constructor where you can supply a custom argument object.
        /// </summary>
        /// <param name="type">The type of hardware event that has occurred.</param>
        /// <param name="message">A text message describing the hardware event that has occurred.</param>
        /// <param name="args">A reference to the originating hardware.</param>
        public CoreHardwareEventArgs(object type, string message, object args)
        {
            this.Type = type;
            this.Message = message;
            this.Arguments = args;
        }

        /// <summary>
        /// Constructor where you do not supply a custom argument object.
        /// </summary>
        /// <param name="type">The type of hardware event that has occurred.</param>
        /// <param name="message">A text message describing the hardware event that has occurred.</param>
        public CoreHardwareEventArgs(object type, string message)
        {
            this.Type = type;
            this.Message = message;
            // Same as passing null args to the three-argument constructor.
            this.Arguments = null;
        }


        /// <summary>
        /// Gets the text message describing the hardware event that has occurred.
        /// </summary>
        public string Message
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of hardware event that has occurred.
        /// </summary>
        public object Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a reference to the originating hardware.
        /// </summary>
        public object Arguments
        {
            get;
            private set;
        }
    }
}
