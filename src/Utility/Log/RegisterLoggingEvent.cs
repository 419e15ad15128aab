using System;

using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Utility.Log
{
    /// <summary>
    /// Register LoggingEvent
    /// </summary>
    public sealed class RegisterLoggingEvent : LoggingEvent
    {
        /// <summary>
        /// State for RegisterLogEvent
        /// </summary>
        public enum OperationType
        {
            /// <summary>
            /// Undefined
            /// </summary>
            [Description("Undefined")] Undefined = 0,

            /// <summary>
            /// REGISTER Read
            /// </summary>
            [Description("READ Reg:        ")] RegRd,

            /// <summary>
            /// REGISTER Write
            /// </summary>
            [Description("WRITE Reg:       ")] RegWr,

            /// <summary>
            /// REGISTER DR Read
            /// </summary>
            [Description("READ(DR) Reg:    ")] RegRdDR,

            /// <summary>
            /// REGISTER DR Write
            /// </summary>
            [Description("WRITE(DR) Reg:   ")] RegWrDR,

            /// <summary>
            /// REGISTER CS Write
            /// </summary>
            [Description("WRITE(CS) Reg:   ")] RegWrCS,
            
            /// <summary>
            /// BITFIELD GetValue
            /// </summary>
            [Description("GET Bitfield:    ")] BFGetVal,

            /// <summary>
            /// BITFIELD SetValue
            /// </summary>
            [Description("SET Bitfield:    ")] BFSetVal,

            /// <summary>
            /// BUFFER 32s Write
            /// </summary>
            [Description("WRITE Buffer:    ")] BufWr32s,

            /// <summary>
            /// BUFFER 32s Write CS
            /// </summary>
            [Description("WRITE(CS) Buffer:")] BufWr32sCS,

            /// <summary>
            /// BUFFER 32s Read Begin
            /// </summary>
            [Description("READ Buffer(32+):")] BufRd32s_beg,

            /// <summary>
            /// BUFFER 32s Read End
            /// </summary>
            [Description("READ Buffer(32-):")] BufRd32s_end,

            /// <summary>
            /// BUFFER 8s Write
            /// </summary>
            [Description("WRITE Buffer:    ")] BufWr8s,

            /// <summary>
            /// BUFFER 8s Write CS
            /// </summary>
            [Description("WRITE(CS) buffer:")] BufWr8sCS,

            /// <summary>
            /// BUFFER 8s Read Begin
            /// </summary>
            [Description("READ Buffer(8+): ")] BufRd8s_beg,

            /// <summary>
            /// BUFFER 8s Read End
            /// </summary>
            [Description("READ Buffer(8-): ")] BufRd8s_end
        }

        /// <summary>
        /// RegisterLoggingEvent Constructor with Exception.
        /// </summary>
        /// <param name="level"><see cref="LogLevel"/></param>
        /// <param name="message">Message</param>
        /// <param name="e">Exception</param>
        public RegisterLoggingEvent(LogLevel level, object message, Exception e) : base(level, message, e)
        {
        }

        /// <summary>
        /// RegisterLoggingEvent Constructor.
        /// </summary>
        /// <param name="level"><see cref="LogLevel"/></param>
        /// <param name="message">Message</param>
        public RegisterLoggingEvent(LogLevel level, object message) : base(level, message)
        {
        }

        /// <summary>
        /// RegisterLoggingEvent Constructor.
        /// </summary>
        /// <param name="level"><see cref="LogLevel"/></param>
        /// <param name="message">Message</param>
        /// <param name="tag">Tag object</param>
        public RegisterLoggingEvent(LogLevel level, object message, object tag) : base(level, message, tag)
        {
        }

        /// <summary>
        /// Trigger operation type.
        /// <see cref="OperationType"/>
        /// </summary>
        public OperationType Operation { get; set; }
    }
}
