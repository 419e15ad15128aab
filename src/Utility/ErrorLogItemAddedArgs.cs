/*
 * Event data carrying the log entry that was added, fixed at construction.
 */
using System;

namespace Keysight.ModularInstruments.Core.Utility
{
    public class ErrorLogItemAddedArgs : EventArgs
    {
        public ErrorLogItemAddedArgs(ErrorLogItem item)
        {
            Item = item;
        }

        public ErrorLogItem Item { get; private set; }
    }
}
