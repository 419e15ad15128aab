/*
 * One error-log entry stamped with local time at creation. Its message and error code are read
 * from the stored exception rather than kept separately.
 */
using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    public class ErrorLogItem
    {
        public ErrorLogItem()
        {
            TimeStamp = DateTime.Now;
        }

        public DateTime TimeStamp { get; set; }
        public ErrorPriorities Priority { get; set; }
        public string Source { get; set; }
        public Exception Exception { get; set; }
        public string Message
        {
            get
            {
                // With no exception the message is the empty string, not null.
                if (Exception == null)
                {
                    return "";
                }
                else
                {
                    return Exception.Message;
                }
            }
        }
        public int ErrorCode
        {
            get
            {
                // Only COMException and its subclasses supply a code. Any other exception, or
                // none, yields -1.
                var pxiException = Exception as COMException;
                if (pxiException != null)
                {
                    return pxiException.ErrorCode;
                }
                else
                {
                    return -1;
                }
            }
        }
    }
}
