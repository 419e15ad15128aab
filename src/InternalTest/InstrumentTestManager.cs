/*
 * Runs a list of tests one after another on one worker thread, merges their result records into
 * one result set, and reports a combined status, progress and text summary. Start resets the
 * shared state and launches StartTest under mMonitorLock. StartTest takes that same lock,
 * subscribes OnTestEvent to each test and waits on each test in turn. Events from the tests pass
 * through OnTestEvent, which merges results, appends text through UpdateStatus and forwards the
 * event to the manager's own subscribers. Callers poll WaitUntilComplete or read GetResults; both
 * read status under mLock.
 */
using Keysight.ModularInstruments.Core.Legacy;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.InternalTest;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.InternalTest
{
    public class InstrumentTestManager : ITestManager, IEnumerator<ITest>, IDisposable, IEnumerator, IEnumerable<ITest>, IEnumerable, ITestEvents
    {
        public const string KEY_TEST_SET = "TestSet";

        #region Constructor
        public InstrumentTestManager(IInstrument instrument, IErrorLog errorLog)
        {
            Instrument = instrument;
            if (null == errorLog)
            {
                throw new InternalApplicationException("ErrorLog must be non-null");
            }
            ErrorLog = errorLog;
            // Starting at Inactive means GetResults called before any Start reports code 0 and
            // "Test was not run."
            UpdateStatus(TestStatus.Inactive, 0, string.Empty, string.Empty);
        }

        public void Dispose()
        {
            try
            {
                if (null != mThread)
                {
                    // If Exit returns false, the worker is aborted; exceptions from either call
                    // are swallowed so that Dispose always goes on to release the instrument and
                    // clear the list.
                    if (!mThread.Exit(1000))
                    {
                        mThread.Abort();
                    }
                    mThread = null;
                }
            }
            catch
            {
            }
            Instrument = null;
            mTests.Clear();
        }
        #endregion

        #region ITestManager Implementation
        /// <inheritdoc />
        protected IErrorLog ErrorLog { get; set; }

        /// <summary>
        /// driver argument 
        /// </summary>
        public IInstrument Instrument { get; private set; }

        /// <summary>
        /// passed to test argument
        /// </summary>
        public object[] Resources { get; set; }

        /// <summary>
        /// Test status argument
        /// </summary>
        public TestStatus Status { get; private set; }

        /// <inheritdoc />
        public string MessageSummary { get; private set; }
        /// <inheritdoc />
        public string ErrorSummary { get; private set; }
        /// <inheritdoc />
        public bool AbortRequest { get; set; }

        /// <inheritdoc />
        ITestEvents ITestManager.TestEvents
        {
            // The manager is its own ITestEvents source, so subscribers receive events re-raised
            // from every test it runs.
            get
            {
                return this;
            }
        }

        /// <inheritdoc />
        public int Count
        {
            get
            {
                return mTests.Count;
            }
        }

        /// <inheritdoc />
        public void Add(ITest item)
        {
            mTests.Add(item);
        }

        /// <inheritdoc />
        public ITest Get(int index)
        {
            // An index at or past Count gives null instead of throwing; a negative index goes
            // straight to the list indexer.
            if (index >= mTests.Count) 
                return null;
            return mTests[index];
        }

        /// <inheritdoc />
        public TestStatus GetResults(out int Code, out string Message, out string Log)
        {
            TestStatus ret;
            lock (mLock)
            {
                ret = Status;
                // The status switch turns the manager's state into a code, a message and a log,
                // and the returned status can differ from Status.
                switch (Status)
                {
                    // If no operation, report without incident
                    case TestStatus.Inactive: 
                        Code = 0;
                        Message = "Test was not run."; 
                        Log = String.Empty;
                        // An inactive manager is reported as Finishing, so a caller sees it as
                        // finished without error.
                        ret = TestStatus.Finishing;
                        break;

                    // Test completed, return the results
                    case TestStatus.Done:
                        // mTestResults is created in Start, so a Done status with no results is
                        // reported as Aborted.
                        if (null != mTestResults)
                        {
                            Code = mTestResults.GetTestCode();
                            Message = mTestResults.GetTestMessage();
                            Log = mTestResults.GetTestLog();
                            ret = TestStatus.Finishing;
                        }
                        else
                        {
                            // Error: test completed with no results
                            Code = -2147204896;
                            Message = "Test completed with no results.";
                            Log = String.Empty;
                            ret = TestStatus.Aborted;
                        }
                        break;
                    default:
                        Code = -2147204895;
                        // For example, with Status Cancelled the message begins "Status =
                        // Cancelled does not equal Done." and is followed by the accumulated
                        // MessageSummary.
                        Message = string.Format("Status = {0} does not equal Done.\nMessage Summary: {1}\n", Status, MessageSummary);
                        Log = String.Empty;
                        if (null != mTestResults)
                        {
                            Message += mTestResults.GetTestMessage();
                            Log = mTestResults.GetTestLog();
                        }
                        ret = Status;
                        break;
                }
            }
            return ret;
        }


        /// <inheritdoc />
        public void SaveTestLog(string Model, string SerialNumber)
        {
            // mTestResults is only created in Start, so this call needs at least one Start first.
            mTestResults.SaveTestLog(Model, SerialNumber);
        }

        /// <inheritdoc />
        public TestStatus Start(InternalTestType testType, object args)
        {
            lock (mMonitorLock)
            {
                // While the worker holds mMonitorLock, a call made here blocks until the whole run
                // ends. This check catches a call that arrives after an earlier Start has left the
                // lock but before its worker has taken it.
                if (Status == TestStatus.Started)
                {
                    ErrorLog.ThrowException(new TestStartException(
                        "Test in progress. Either abort the current test or wait until the test completes."));
                    return TestStatus.Aborted;
                }
                mCurrentProgress = 0;
                MessageSummary = string.Empty;
                ErrorSummary = string.Empty;
                Status = TestStatus.Started;
                AbortRequest = false;
                mTestType = testType;
                mTestResults = new TestResults(testType, ErrorLog);
                // StartTest takes this same mMonitorLock, so the worker thread waits until Start
                // leaves the lock. Every reset above is therefore in place before any test runs.
                mThread = new ThreadWrapper(this.StartTest) { Name = testType.ToString() };
                mThread.Start(args);

                int progress;
                string message;
                return WaitUntilComplete(0, out progress, out message);
            }
        }

        /// <inheritdoc />
        public TestStatus WaitUntilComplete(int timeout, out int progress, out string message)
        {
            if (null != mThread)
            {
                mThread.WaitUntilFinished(timeout);
            }
            lock(mLock)
            {
                progress = mCurrentProgress;
                message = MessageSummary;
                return Status;
            }
        }

        #endregion ITestManager Implementation

        #region IEnumerator/IEnumerable Implementation

        /// <inheritdoc />
        public bool MoveNext()
        {
            // The index starts before the first test, so the first MoveNext lands on index 0.
            mEnumerableIndex++;
            // As an IEnumerator this uses a single shared cursor; call Reset to enumerate again.
            return mEnumerableIndex < mTests.Count;
        }

        /// <inheritdoc />
        public void Reset()
        {
            mEnumerableIndex = -1;
        }

        /// <inheritdoc />
        public ITest Current
        {
            get { return Get(mEnumerableIndex); }
        }

        /// <inheritdoc />
        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        /// <inheritdoc />
        public IEnumerator<ITest> GetEnumerator()
        {
            // Returns a separate enumerator, so each enumeration keeps its own position.
            return mTests.GetEnumerator();
        }

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion IEnumerator/IEnumerable Implementation

        #region StartTest

        private void StartTest(object args)
        {
            lock (mMonitorLock)
            {
                try
                {
                    // n is only used inside the loop, so an empty list never reaches the division
                    // by n.
                    var n = mTests.Count; // Loop done for each test
                    var progress = 0;
                    foreach (var t in mTests)
                    {
                        var status = TestStatus.Started;
                        var stage = String.Empty;
                        if (null == t)
                        {
                            ErrorLog.ThrowException(new NotImplementedException(string.Format("Test not found.")));
                            status = TestStatus.Aborted;
                        }
                        else
                        {
                            stage = t.Name;
                            // Removing before adding leaves exactly one subscription, even when
                            // the same test object is run again or appears twice in the list.
                            t.TestEvents.TestEvent -= this.OnTestEvent;
                            t.TestEvents.TestEvent += this.OnTestEvent;

                            // Each test gets the manager's Resources and the same args object.
                            t.Start(Resources, args);
                            // This resets the manager's progress to 0 after the test's own Started
                            // event. The test's later events then overwrite progress with the
                            // test's own percentages.
                            UpdateStatus(TestStatus.Started, 0, "Test started ...", "");
                            while (status == TestStatus.Started)
                            {
                                // AbortRequest is only checked between WaitUntilComplete calls.
                                // When it is set, the thrown exception skips every remaining test,
                                // gets logged by the catch block, and the finally block then
                                // raises Done.
                                if (AbortRequest)
                                {
                                    var errorMessage = String.Format("Test aborted.");

                                    UpdateStatus(TestStatus.Cancelled, 100, errorMessage, errorMessage);
                                    mTestResults.Add(new InstrumentTestRecord(Instrument.ModelNumber, Instrument.SerialNumber, null, t.ToString(), 0) { CustomErrorMessage = errorMessage });
                                    throw new TestStartException(errorMessage);
                                }
                                int _;
                                string __;
                                // The loop keeps waiting only while the test still reports
                                // Started; any other status, including Finishing, ends the wait.
                                status = t.WaitUntilComplete(-1, out _, out __);
                            }

                        }
                        // Integer division: with 3 tests each adds 33, reaching 99, and the final
                        // Done event in the finally block sets 100.
                        progress += (100 / n);

                        if (status == TestStatus.Done)
                        {
                            // A finished test leaves the manager at Started, because more tests
                            // may follow.
                            UpdateStatus(TestStatus.Started, progress, stage + " complete.", string.Empty);
                        }
                        else
                        {
                            // A test that ends in any status other than Done is recorded, and the
                            // loop still goes on to the next test.
                            UpdateStatus(status, progress, stage + " did not complete.", string.Empty);
                        }
                    }
                    // The finally block still runs after this return.
                    return;
                }
                catch (Exception ex)
                {
                    ErrorLog.AddError(ex);
                }
                finally
                {
                    lock (mLock)
                    {
                        // On the normal path the last update leaves Status at Started or at the
                        // last test's final status. In that case this raises the manager's own
                        // Done event at 100.
                        if (Status != TestStatus.Done)
                        {
                            OnTestEvent(this, new TestEventArgs(TestStatus.Done, 100, string.Format("Test complete.")));
                        }
                    }
                    // Finished is called only after the Done update has been stored.
                    mThread.Finished();
                }
            }
        }
        #endregion

        #region Test Events
        /// <inheritdoc />
        public event EventHandler<TestEventArgs> TestEvent;

        /// <summary>
        /// Method to implement individual test event.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="args">TestEventArgs object</param>
        protected void OnTestEvent(object sender, TestEventArgs args)
        {
            try
            {
                var message = string.Empty;
                var error = string.Empty;
                switch (args.Status)
                {
                    case TestStatus.Finishing:
                        // AbstractTest sends its TestResults collection as Results on its
                        // Finishing event, so that collection takes the Merge branch, while a
                        // single TestRecord is added on its own.
                        var testRecord = args.Results as TestRecord;
                        if (testRecord != null)
                        {
                            mTestResults.Add(testRecord);
                        }
                        var testResults = args.Results as TestResults;
                        if (testResults != null)
                        {
                            mTestResults.Merge(testResults);
                        }
                        break;
                    case TestStatus.Started:
                        message = args.Message;
                        break;
                    case TestStatus.Aborted:
                        // For example, the message "Timeout" with an error whose message is "No
                        // response" gives the error text "Timeout, No response".
                        error = (null == args.Error) ? args.Message : string.Format("{0}, {1}", args.Message, args.Error.Message);
                        break;
                    case TestStatus.Done:
                        break;
                }
                // Every event overwrites Status and progress, including Finishing and Done events
                // from a single test; only the text depends on the case above.
                UpdateStatus(args.Status, args.Progress, message, error);
                if (null != TestEvent)
                {
                    // The same args object goes to subscribers. A subscriber that sets
                    // AbortRequest on it is therefore seen by the raising AbstractTest once its
                    // handlers return.
                    TestEvent.Invoke(sender, args);
                }
            }
            catch
            {
                // no t much to do here. Can't call LogError, otherwise we get a stack overflow. Swallow the exception
            }
        }
        #endregion Test Events

        #region Measurements
        /// <summary>
        /// Gets the Voltage Measurement
        /// </summary>
        /// <param name="driver"> InstrumentDriver </param>
        /// <param name="model"> IModule Driver Model </param>
        /// <param name="detector"> Detector for measurement of power and voltages. (refer programming model)</param>
        /// <param name="simulatedResult"> Simulation Result</param>
        /// <returns>Live Measurement</returns>
        protected double GetMeasurement(IInstrument driver, string model, string detector, double simulatedResult)
        {
            double measurement;
            if (driver.IsSimulated)
            {
                measurement = simulatedResult;
            }
            else
            {
                // This is the same selection as AbstractTest.GetMeasurement: the value at index 4
                // of the array returned by MeasureABus.
                measurement = driver.GetModuleService(model).MeasureABus(detector, 800, 1, 1, 5)[4];
            }
            return measurement;
        }
        #endregion // Measurements


        #region Update Status
        /// <summary>
        /// Update test status
        /// </summary>
        /// <param name="status"> Test status</param>
        /// <param name="progress"> Test progress in %</param>
        /// <param name="message"> Status message </param>
        /// <param name="error"> Error message</param>
        private void UpdateStatus(TestStatus status, int progress, string message, string error)
        {
            lock (mLock)
            {
                Status = status;
                mCurrentProgress = progress;
                // The summaries only grow: "A complete." followed by "B complete." gives "A
                // complete.\nB complete.\n". Empty strings add nothing, and Start clears both
                // summaries.
                if (!string.IsNullOrEmpty(message))
                {
                    MessageSummary = MessageSummary + message + "\n";
                }
                if (!string.IsNullOrEmpty(error))
                {
                    ErrorSummary = ErrorSummary + error + "\n";
                }
            }
        }
        #endregion Update Status

        #region Fields
        private InternalTestType mTestType;
        private ITestResults mTestResults;
        /// <summary>
        /// mMonitorLock is held by Start and for a whole StartTest run, which keeps each run apart
        /// from the next; mLock only guards short reads and writes of status.
        /// </summary>
        private readonly object mMonitorLock = new object();
        private readonly List<ITest> mTests = new List<ITest>();
        /// <summary>
        /// Lock for current message and progress queries
        /// </summary>
        protected readonly object mLock = new object();

        private ThreadWrapper mThread;
        private int mCurrentProgress;
        /// <summary>
        /// The cursor starts before the first test, matching Reset.
        /// </summary>
        private int mEnumerableIndex = -1;

        #endregion Fields
    }
}
