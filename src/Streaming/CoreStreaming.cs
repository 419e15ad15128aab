/*
 * Holds the stream readers and writers of an instrument and the one of each that is selected.
 * Subclasses fill the arrays through the protected setters. While an array is null or empty,
 * reading or writing its selection throws PropertyNotSupportedException, and Dispose disposes each
 * reader and writer that implements IDisposable.
 */
using Keysight.ModularInstruments.Streaming;
using Keysight.ModularInstruments.Core.Utility;
using System;

namespace Keysight.ModularInstruments.Core.Streaming
{
    public class CoreStreaming : IStreaming
    {
        /// <summary>
        /// Empty arrays by default, so until a subclass sets them both selections are unsupported
        /// and Dispose loops over nothing.
        /// </summary>
        protected IStreamReader[] mStreamReaders = new IStreamReader[0];
        protected IStreamReader mSelectedStreamReader = null;
        protected IStreamWriter[] mStreamWriters = new IStreamWriter[0];
        protected IStreamWriter mSelectedStreamWriter = null;

        public virtual IStreamReader[] StreamReaders
        {
            get { return this.mStreamReaders; }
            protected set { this.mStreamReaders = value; }
        }

        public virtual IStreamReader SelectedStreamReader
        {
            get
            {
                if (StreamReaders == null || StreamReaders.Length == 0)
                    throw new PropertyNotSupportedException("SelectedStreamReader property not supported");

                return mSelectedStreamReader;
            }
            set
            {
                if (StreamReaders == null || StreamReaders.Length == 0)
                    throw new PropertyNotSupportedException("SelectedStreamReader property not supported");

                // Any value is stored, including null or a reader that is not in StreamReaders.
                mSelectedStreamReader = value;
            }
        }

        public virtual IStreamWriter[] StreamWriters
        {
            get { return this.mStreamWriters; }
            protected set { this.mStreamWriters = value; }
        }

        public virtual IStreamWriter SelectedStreamWriter
        {
            get
            {
                if (StreamWriters == null || StreamWriters.Length == 0)
                    throw new PropertyNotSupportedException("SelectedStreamWriter property not supported");

                return mSelectedStreamWriter;
            }
            set
            {
                if (StreamWriters == null || StreamWriters.Length == 0)
                    throw new PropertyNotSupportedException("SelectedStreamWriter property not supported");

                mSelectedStreamWriter = value;
            }
        }

        /// <summary>
        /// Walks the fields rather than the virtual properties, and leaves alone any entry that
        /// does not implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            foreach (var readers in mStreamReaders)
                if (readers is IDisposable) { (readers as IDisposable).Dispose(); }

            foreach (var writers in mStreamWriters)
                if (writers is IDisposable) { (writers as IDisposable).Dispose(); }
        }
    }
}
