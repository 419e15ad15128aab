/*
 * Event data carrying one error priority value, set once by the constructor and read-only
 * afterwards.
 */
using System;

namespace Keysight.ModularInstruments.Core.Utility
{
    public class ErrorLogPriorityArgs : EventArgs
    {
        public ErrorLogPriorityArgs(ErrorPriorities value)
        {
            Priority = value;
        }

        public ErrorPriorities Priority { get; private set; }
    }
}
