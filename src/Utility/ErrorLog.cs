using System;
using System.Collections.Generic;
using System.Threading;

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
        /// Orders items across all logs, so "oldest first" holds between a log and its children.
        /// </summary>
        private static long mSequence;

        private readonly object mLock = new object();
        private readonly List<KeyValuePair<long, ErrorLogItem>> mItems = new List<KeyValuePair<long, ErrorLogItem>>();
        private readonly List<IErrorLog> mChildren = new List<IErrorLog>();
        private readonly string mName;

        /// <summary>
        /// Creates an empty log; name becomes the Source of the items queued here.
        /// </summary>
        public ErrorLog(string name)
        {
            mName = name;
            ErrorFilterLevel = ErrorPriorities.Info;
        }

        /// <summary>
        /// Items of a lower priority than this are not queued. Info (the default) keeps everything.
        /// </summary>
        public ErrorPriorities ErrorFilterLevel { get; set; }

        /// <inheritdoc />
        public bool IsEmpty
        {
            get
            {
                lock (mLock)
                {
                    if (mItems.Count > 0)
                    {
                        return false;
                    }
                    foreach (IErrorLog child in mChildren)
                    {
                        if (!child.IsEmpty)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Adds a child log. Null, this log itself and a child already added are ignored.
        /// </summary>
        public void AddChild(IErrorLog errorLog)
        {
            lock (mLock)
            {
                if (errorLog != null && errorLog != this && !mChildren.Contains(errorLog))
                {
                    mChildren.Add(errorLog);
                }
            }
        }

        /// <summary>
        /// Queues e: an InformationException as Info, a WarningException as Warning, anything else as
        /// Error. Dropped when its priority is below ErrorFilterLevel.
        /// </summary>
        public void AddError(Exception e)
        {
            ErrorPriorities priority = ErrorPriorities.Error;
            if (e is InformationException)
            {
                priority = ErrorPriorities.Info;
            }
            else if (e is WarningException)
            {
                priority = ErrorPriorities.Warning;
            }
            if (priority < ErrorFilterLevel)
            {
                return;
            }

            var item = new ErrorLogItem { Priority = priority, Source = mName, Exception = e };
            lock (mLock)
            {
                mItems.Add(new KeyValuePair<long, ErrorLogItem>(Interlocked.Increment(ref mSequence), item));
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
                ErrorLog owner;
                long sequence;
                ErrorPriorities priority;
                // A child's own caller may take the chosen item between the search and the removal;
                // then the search is repeated.
                while (FindFirst(info, out owner, out sequence, out priority))
                {
                    ErrorLogItem item = owner.Remove(sequence);
                    if (item != null)
                    {
                        return item;
                    }
                }
                // Logs of another IErrorLog kind cannot be searched in place; they are asked last.
                foreach (IErrorLog child in mChildren)
                {
                    if (!(child is ErrorLog))
                    {
                        ErrorLogItem item = child.GetFirstItem(info);
                        if (item != null)
                        {
                            return item;
                        }
                    }
                }
                return null;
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
        /// Searches this log and its ErrorLog children for the best item of at least the given priority:
        /// highest priority, then lowest sequence number (oldest).
        /// </summary>
        private bool FindFirst(ErrorPriorities minimum, out ErrorLog owner, out long sequence, out ErrorPriorities priority)
        {
            owner = null;
            sequence = 0;
            priority = minimum;
            lock (mLock)
            {
                foreach (KeyValuePair<long, ErrorLogItem> entry in mItems)
                {
                    if (entry.Value.Priority >= minimum
                        && (owner == null || entry.Value.Priority > priority || (entry.Value.Priority == priority && entry.Key < sequence)))
                    {
                        owner = this;
                        sequence = entry.Key;
                        priority = entry.Value.Priority;
                    }
                }
                foreach (IErrorLog child in mChildren)
                {
                    ErrorLog childLog = child as ErrorLog;
                    ErrorLog childOwner;
                    long childSequence;
                    ErrorPriorities childPriority;
                    if (childLog != null && childLog.FindFirst(minimum, out childOwner, out childSequence, out childPriority)
                        && (owner == null || childPriority > priority || (childPriority == priority && childSequence < sequence)))
                    {
                        owner = childOwner;
                        sequence = childSequence;
                        priority = childPriority;
                    }
                }
            }
            return owner != null;
        }

        /// <summary>
        /// Removes and returns the item with the given sequence number; null when it is gone.
        /// </summary>
        private ErrorLogItem Remove(long sequence)
        {
            lock (mLock)
            {
                for (int i = 0; i < mItems.Count; i++)
                {
                    if (mItems[i].Key == sequence)
                    {
                        ErrorLogItem item = mItems[i].Value;
                        mItems.RemoveAt(i);
                        return item;
                    }
                }
                return null;
            }
        }
    }
}
