using System;
using System.Threading;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// A background worker thread with the events its body and its owner use to talk: Signal wakes a
    /// body waiting in WaitForSignal, Exit asks it to end and waits for it, Finished (called by the
    /// body, and done anyway when the body returns) releases WaitUntilFinished. Stopping is
    /// cooperative: this runtime cannot abort a thread, so the body must return once WaitForSignal
    /// reports the exit request.
    /// </summary>
    public class ThreadWrapper
    {
        private readonly ParameterizedThreadStart mStart;
        private readonly Thread mThread;
        private readonly ManualResetEvent mExit = new ManualResetEvent(false);
        private readonly AutoResetEvent mSignal = new AutoResetEvent(false);
        private readonly ManualResetEvent mFinished = new ManualResetEvent(false);
        private bool mStarted;

        /// <summary>
        /// Wraps a thread that runs start; begin it with Start().
        /// </summary>
        public ThreadWrapper(ThreadStart start)
            : this(args => start())
        {
        }

        /// <summary>
        /// Wraps a thread that runs start with the argument given to Start(object).
        /// </summary>
        public ThreadWrapper(ParameterizedThreadStart start)
        {
            mStart = start;
            mThread = new Thread(Run) { IsBackground = true };
        }

        /// <summary>
        /// The thread's name; set it before Start.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True while the thread runs.
        /// </summary>
        public bool IsAlive
        {
            get { return mThread.IsAlive; }
        }

        /// <summary>
        /// Starts the thread.
        /// </summary>
        public void Start()
        {
            Start(null);
        }

        /// <summary>
        /// Starts the thread, passing args to a parameterized body.
        /// </summary>
        public void Start(object args)
        {
            mThread.Name = Name;
            mStarted = true;
            mThread.Start(args);
        }

        /// <summary>
        /// Wakes the body from WaitForSignal (or lets its next call return at once).
        /// </summary>
        public void Signal()
        {
            mSignal.Set();
        }

        /// <summary>
        /// Called by the body: waits up to timeoutMs milliseconds (-1: no limit) for Signal or an exit
        /// request. Returns 0 when an exit was requested, 1 when signalled, WaitHandle.WaitTimeout when
        /// the time ran out.
        /// </summary>
        public int WaitForSignal(int timeoutMs)
        {
            return WaitHandle.WaitAny(new WaitHandle[] { mExit, mSignal }, timeoutMs);
        }

        /// <summary>
        /// Called by the body when its work is done, to release WaitUntilFinished.
        /// </summary>
        public void Finished()
        {
            mFinished.Set();
        }

        /// <summary>
        /// Waits up to timeout milliseconds for Finished; a negative timeout waits without limit, 0 only
        /// looks.
        /// </summary>
        public void WaitUntilFinished(int timeout)
        {
            mFinished.WaitOne(timeout < 0 ? Timeout.Infinite : timeout);
        }

        /// <summary>
        /// Asks the body to end (WaitForSignal returns 0) and waits up to timeout milliseconds for the
        /// thread to end. True when it has ended, or never started.
        /// </summary>
        public bool Exit(int timeout)
        {
            mExit.Set();
            if (!mStarted)
            {
                return true;
            }
            return mThread.Join(timeout < 0 ? Timeout.Infinite : timeout);
        }

        /// <summary>
        /// Gives the thread up: requests exit as Exit does and releases WaitUntilFinished without
        /// waiting. The thread itself ends only when its body returns.
        /// </summary>
        public void Abort()
        {
            mExit.Set();
            mFinished.Set();
        }

        private void Run(object args)
        {
            try
            {
                mStart(args);
            }
            catch (Exception)
            {
                // An exception that leaves a thread would end the whole process, so it stops here; a
                // worker that must report a failure queues it in its error log before it gets here.
            }
            finally
            {
                mFinished.Set();
            }
        }
    }
}
