using System;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// A thread-safe queue of <see cref="ErrorLogItem"/>s. Items are taken highest priority first and,
    /// within one priority, oldest first; the items of child logs (AddChild) take part as if they were
    /// this log's own.
    /// </summary>
    public class ErrorLog : IErrorLog
    {
        /// <summary>
        /// One lock for all logs, since taking an item searches a log and its children together.
        /// </summary>
        private static readonly object mLock = new object();

        /// <summary>
        /// Orders items across all logs, so "oldest first" holds between a log and its children.
        /// </summary>
        private static long mSequence;

        private readonly List<KeyValuePair<long, ErrorLogItem>> mItems = new List<KeyValuePair<long, ErrorLogItem>>();
        private readonly List<ErrorLog> mChildren = new List<ErrorLog>();
        private readonly string mName;

        /// <summary>
        /// Creates an empty log; name becomes the Source of the items queued here.
        /// </summary>
        public ErrorLog(string name)
        {
            mName = name;
        }

        /// <summary>
        /// Items of a lower priority than this are not queued. Info (the default) keeps everything.
        /// </summary>
        public ErrorPriorities ErrorFilterLevel { get; set; }

        /// <summary>
        /// Raised after an item is queued in this log; not for an item the filter level drops.
        /// </summary>
        public event EventHandler<ErrorLogItemAddedArgs> ItemAdded;

        /// <inheritdoc />
        public bool IsEmpty
        {
            get
            {
                lock (mLock)
                {
                    return mItems.Count == 0 && mChildren.TrueForAll(child => child.IsEmpty);
                }
            }
        }

        /// <summary>
        /// Adds a child log; null and a child already added are ignored.
        /// </summary>
        public void AddChild(IErrorLog errorLog)
        {
            lock (mLock)
            {
                if (errorLog != null && !mChildren.Contains((ErrorLog)errorLog))
                {
                    mChildren.Add((ErrorLog)errorLog);
                }
            }
        }

        /// <summary>
        /// Queues e: an InformationException as Info, a WarningException as Warning, anything else as
        /// Error. Dropped when its priority is below ErrorFilterLevel.
        /// </summary>
        public void AddError(Exception e)
        {
            ErrorPriorities priority = e is InformationException ? ErrorPriorities.Info
                : e is WarningException ? ErrorPriorities.Warning
                : ErrorPriorities.Error;
            if (priority < ErrorFilterLevel)
            {
                return;
            }

            var item = new ErrorLogItem { Priority = priority, Source = mName, Exception = e };
            lock (mLock)
            {
                mItems.Add(new KeyValuePair<long, ErrorLogItem>(++mSequence, item));
            }
            EventHandler<ErrorLogItemAddedArgs> itemAdded = ItemAdded;
            if (itemAdded != null)
            {
                itemAdded(this, new ErrorLogItemAddedArgs(item));
            }
        }

        /// <summary>
        /// Queues an <see cref="InternalApplicationException"/> with the message, at Error priority.
        /// </summary>
        public void AddInternalError(string message)
        {
            AddError(new InternalApplicationException(message));
        }

        /// <inheritdoc />
        public ErrorLogItem GetFirstItem(ErrorPriorities info)
        {
            lock (mLock)
            {
                ErrorLog owner = null;
                var first = new KeyValuePair<long, ErrorLogItem>();
                FindFirst(info, ref owner, ref first);
                if (owner == null)
                {
                    return null;
                }
                owner.mItems.Remove(first);
                return first.Value;
            }
        }

        /// <summary>
        /// Takes the item GetFirstItem(info) returns; if there is one, removes all other items of at
        /// least that priority too (here and in the children), then throws the item's exception.
        /// </summary>
        public void ThrowFirstItem(ErrorPriorities info)
        {
            ErrorLogItem item = GetFirstItem(info);
            if (item == null)
            {
                return;
            }
            while (GetFirstItem(info) != null)
            {
            }
            throw item.Exception;
        }

        /// <summary>
        /// Throws e.
        /// </summary>
        public void ThrowException(Exception e)
        {
            throw e;
        }

        /// <summary>
        /// Searches this log and its children for an item of at least the given priority that comes
        /// before first (higher priority, or the same priority and older); owner is the log holding first.
        /// </summary>
        private void FindFirst(ErrorPriorities minimum, ref ErrorLog owner, ref KeyValuePair<long, ErrorLogItem> first)
        {
            foreach (KeyValuePair<long, ErrorLogItem> entry in mItems)
            {
                ErrorPriorities priority = entry.Value.Priority;
                if (priority >= minimum && (owner == null || priority > first.Value.Priority
                    || (priority == first.Value.Priority && entry.Key < first.Key)))
                {
                    owner = this;
                    first = entry;
                }
            }
            foreach (ErrorLog child in mChildren)
            {
                child.FindFirst(minimum, ref owner, ref first);
            }
        }
    }
}
