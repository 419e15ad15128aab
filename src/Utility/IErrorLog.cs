using System;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// A queue of errors, warnings and information items, with child logs whose items count as its own.
    /// </summary>
    public interface IErrorLog
    {
        /// <summary>
        /// True when neither this log nor any child log holds an item.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Adds a log whose items this log reports and takes too.
        /// </summary>
        void AddChild(IErrorLog errorLog);

        /// <summary>
        /// Queues the exception as an item; its priority follows from its type.
        /// </summary>
        void AddError(Exception e);

        /// <summary>
        /// Queues an internal application error with the given message.
        /// </summary>
        void AddInternalError(string message);

        /// <summary>
        /// Removes and returns the first item of the highest priority present, considering only items of
        /// at least the given priority; null when there is none.
        /// </summary>
        ErrorLogItem GetFirstItem(ErrorPriorities info);

        /// <summary>
        /// Throws the exception of the item GetFirstItem would return, after removing every item of at
        /// least that priority; does nothing when there is no such item.
        /// </summary>
        void ThrowFirstItem(ErrorPriorities info);

        /// <summary>
        /// Throws the exception at once; it is not queued.
        /// </summary>
        void ThrowException(Exception e);
    }
}
