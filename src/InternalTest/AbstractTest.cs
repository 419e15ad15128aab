using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.InternalTest;
using Microsoft.Win32;
using Keysight.ModularInstruments.Core.Module;

namespace Keysight.ModularInstruments.Core.InternalTest
{
    /// <summary>
    /// Base for a single instrument test. Start runs Execute on its own thread, and every status
    /// change goes through OnTestEvent so that polled state and subscribers agree.
    /// </summary>
    abstract public class AbstractTest : ITest, ITestEvents
    {
        public const double MHz_To_Hz = 1e6;
        public const double Hz_To_MHz = 1e-6;
        public const double GHz_To_Hz = 1e9;
        public const double Hz_To_GHz = 1e-9;
        public const string KEY_TEST_SET = "TestSet";
        public const string KEY_IS_SMI = "IsSMI";

        #region Constructor

        /// <summary>
        /// Status begins as Inactive with empty message and zero progress, so WaitUntilComplete
        /// gives defined values before any Start.
        /// </summary>
        protected AbstractTest(IInstrument instrument, string name, IErrorLog errorLog)
        {
            this.TestScope = instrument;
            Name = name;
            ErrorLog = errorLog;
            Status = TestStatus.Inactive;
            mCurrentMessage = String.Empty;
            mCurrentProgress = 0;
        }

        #endregion Constructor

        #region ITest Implementation

        /// <inheritdoc />
        public IErrorLog ErrorLog { get; set; }

        /// <inheritdoc />
        public IInstrument TestScope { get; private set; }

        /// <inheritdoc />
        public object[] Resources { get; set; }

        /// <inheritdoc />
        public TestStatus Status { get; private set; }

        /// <inheritdoc />
        public string Name { get; private set; }

        /// <inheritdoc />
        public object Args { get; set; }

        /// <inheritdoc />
        public bool AbortRequest { get; set; }

        /// <inheritdoc />
        ITestEvents ITest.TestEvents
        {
            get
            {
                return this;
            }
        }

        /// <inheritdoc />
        public virtual TestStatus Start(object[] resources, object args)
        {
            // Check for a running legacy test.
            if ((null != mThread) && mThread.IsAlive)
            {
                // Polls every 10 ms for up to 1000 ms in total, so about 100 checks, before
                // treating the earlier run as still active.
                const int timeout = 10; // milliseconds.
                const int MAX_WAIT = 1000; // total wait in milliseconds.

                // The thread field is checked again on each pass because the worker thread can
                // finish while this loop sleeps.
                for (var wait = 0; wait < MAX_WAIT; wait += timeout)
                {
                    System.Threading.Thread.Sleep(timeout);
                    if ((null == mThread) || !mThread.IsAlive)
                        break;
                }
                // Only a thread still alive after the full wait blocks a new start; one that ends
                // during the wait is replaced quietly.
                if ((null != mThread) && mThread.IsAlive)
                {
                    throw new TestStartException(string.Format("Test '{0}' is already running", Name));
                }
            }

            // Sets some test properties and initializes the log file
            Resources = resources;
            Args = args;

            // Parse any passed arguments. This format applies when test execution
            //  is invoked from the Automation Interface.
            string argString = args as string;
            // Only strings holding an '=' are converted to a dictionary. Any other string stays in
            // Args unchanged, so ParseSetting sees no dictionary and uses its defaults.
            if (null != argString && Regex.IsMatch(argString, ".*=.*"))
            {
                // Keys match without regard to case, so "testset=SelfTest" and "TestSet=SelfTest"
                // find the same entry.
                var dict = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                char[] delimiters = { ',', ';' };
                char[] keysDelim = { '=' };
                // Pairs may be split by ',' or ';', and empty pieces such as those from ",," are
                // dropped.
                string[] arguments = argString.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                foreach (string arg in arguments)
                {
                    // no case checking necessary. Keys compare as case insensitive.
                    string[] keys = arg.Split(keysDelim, StringSplitOptions.RemoveEmptyEntries);
                    // A piece that does not split into exactly one key and one value is ignored,
                    // for example "a", "a=" or "a=b=c". A repeated key keeps its last value.
                    if (keys.Length == 2)
                    {
                        dict[keys[0].Trim()] = keys[1].Trim();
                    }
                }
                Args = dict;
            }

            // Validation runs before the thread starts, so a bad argument throws on the caller's
            // thread and no run begins.
            ValidateInputParameters(resources, Args);

            // The abort flag is cleared before the Started status is published, so a subscriber
            // that asks to abort on that event is not undone.
            AbortRequest = false;
            var message = string.Format("Test '{0}' is starting...", Name);
            OnTestEvent(TestStatus.Started, 0, message);

            // The thread is created only after validation has passed, so a failed Start leaves the
            // previous thread reference in place.
            mThread = new ThreadWrapper(this.ExecuteWrapper) { Name = Name };
            mThread.Start();
            return TestStatus.Started;
        }

        /// <inheritdoc />
        public virtual TestStatus WaitUntilComplete(int timeout, out int progress, out string message)
        {
            // A negative or zero timeout is handed to ThreadWrapper as given. The result is read
            // under the lock because the worker thread writes these fields.
            if (null != mThread)
            {
                mThread.WaitUntilFinished(timeout);
            }
            lock (mLock)
            {
                progress = mCurrentProgress;
                message = mCurrentMessage;
                return Status;
            }
        }

        /// <inheritdoc />
        public event EventHandler<TestEventArgs> TestEvent;

        #endregion ITest Implementation

        #region Protected Methods

        /// <summary>
        /// Method to raise the <see cref="ITestEvents.TestEvent"/>. Calls the overloaded 
        /// method to handle the raising of the event.
        /// </summary>
        /// <param name="status">Current <see cref="TestStatus"/> object.</param>
        /// <param name="progress">Progress percentage (0-100)</param>
        /// <param name="message">Interpretation of data depends on the <see cref="TestStatus"/> values. i.e Error Message </param>
        protected virtual void OnTestEvent(TestStatus status, int progress, string message)
        {
            OnTestEvent(new TestEventArgs(status, progress, message));
        }

        /// <summary>
        /// Method to raise the <see cref="ITestEvents.TestEvent"/>.
        /// </summary>
        /// <param name="args"> TestEventArgs object. </param>
        protected virtual void OnTestEvent(TestEventArgs args)
        {
            // Exceptions from subscribers or from status updates are logged and not rethrown, so
            // they never stop the worker thread.
            try
            {
                UpdateStatus(args.Status, args.Progress, args.Message);
                if (null != TestEvent)
                {
                    TestEvent.Invoke(this, args);
                    // A subscriber asks for an abort by setting AbortRequest on the event args.
                    // The flag is only ever set here, never cleared.
                    if (args.AbortRequest)
                    {
                        AbortRequest = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // ErrorLog may be null because the constructor does not check it, and then the
                // exception is dropped.
                if (null != ErrorLog)
                {
                    // Note: Legacy tests access ErrorLog after the test has completed.
                    //  Error log reporting has not been multi-threaded.
                    ErrorLog.AddError(ex);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Thread function for all legacy test execution.
        /// </summary>
        private void ExecuteWrapper()
        {
            // Order is: clear the instrument error queue, initialize, execute, finalize.
            // ExecuteFinalize then always reports results and Done, even if a step throws.
            try
            {
                // Clear all the present errors
                if (TestScope != null)
                {
                    int errorCode;
                    string errorMessage;
                    // Queries until the instrument reports code 0, so errors left from earlier
                    // work are not charged to this test.
                    do
                    {
                        TestScope.ErrorQuery(out errorCode, out errorMessage);
                    }
                    while (errorCode != 0);

                }
                // Any abort request left from an earlier run was already cleared in Start.
                try
                {
                    TestInitialize();
                    Execute();
                    TestFinalize();
                }
                finally
                {
                    ExecuteFinalize();
                }
            }
            catch (Exception ex)
            {
                // Catch any exceptions that are raised in threads started inside the library.
                //  At this point, unless the exception is raised in threads started by the calling 
                //  application, i.e. Python Libraries, there is no way these exceptions could be handled by 
                //  the calling application. Since there is no simple way to handle asynchronous exceptions
                //  We will just gather them here to prevent the library from bringing down the entire process.
                var testEvent = new TestEventArgs("Unhandled exception", ex);
                // An exception reaches subscribers and the error log as an event instead of ending
                // the process.
                OnTestEvent(testEvent);
            }
            finally
            {
                // The wrapper is marked finished first, so waiters are released even if raising
                // Done below fails.
                mThread.Finished();
                lock (mLock)
                {
                    // Guarantees exactly one final Done state, even when ExecuteFinalize threw
                    // before it could send its own.
                    if (Status != TestStatus.Done)
                    {
                        OnTestEvent(TestStatus.Done, 100, "Test finished (but did not generate 'Done' event).");
                    }
                }
            }
        }

        /// <summary>
        /// Reports the test results and signals that the test is done.
        /// </summary>
        protected void ExecuteFinalize()
        {
            // The collected results go out with a Finishing event before Done. The manager merges
            // results on Finishing, so they are in place before it sees Done.
            var args = new TestEventArgs(TestStatus.Finishing, 0, string.Empty, mTestResults);
            OnTestEvent(args);
            var message = string.Format("Summary: {0} complete.", Name);
            OnTestEvent(TestStatus.Done, 100, message);
        }
       
        /// <summary>
        /// Function to validate the Input parameters before the actual start of the test.
        /// </summary>
        /// <param name="resources">IInstrument</param>
        /// <param name="args">Dictionary of test specific parameters to the test</param>
        protected virtual void ValidateInputParameters(object[] resources, object args)
        {
           // With no "TestSet" key, mTestSet is SelfTest. A value that is not a TestSets name
           // throws from Enum.Parse and stops Start.
           ParseSetting(args, TestSets.SelfTest, out mTestSet);
        }

        /// <summary>
        /// Method to get the version of the Keysight I/O Library and determine if it is at least the
        /// version, "minimumVersion", to perform the requested self-test operations.
        /// </summary>
        /// <param name="minimumVersion"></param>
        protected virtual void TestKeysightIo(string minimumVersion)
        {
            // Looks under the Keysight registry key first and then under the Agilent one. If
            // neither exists, a failing record is written instead of an exception.
            var subkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Keysight\IO Libraries Suite\CurrentVersion");

            if (subkey == null)
            {
                subkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Agilent\IO Libraries Suite\CurrentVersion");
            }

            bool isSuccess;
            string customErrorMessage;

            if (subkey == null)
            {
                isSuccess = false;
                customErrorMessage = string.Format("Unable to verify Keysight IO version against the minimum required version, {0}.", minimumVersion);
            }
            else
            {
                // Assumes a CurrentVersion value is present; if it is missing, the ToString call
                // throws.
                string version = subkey.GetValue("CurrentVersion").ToString();
                // Passes when the installed version is equal to or newer than minimumVersion.
                isSuccess = (Support.CompareVersion(String.Empty, version, minimumVersion) >= 0);
                customErrorMessage = isSuccess ? string.Empty : string.Format("Keysight IO version, {0}, is earlier than the minimum required, {1}.", version, minimumVersion);
            }

            // This four-argument overload throws NotSupportedException in this class, so only a
            // subclass that overrides it can call this method.
            AddTestRecord("KeysightIOVersion", isSuccess, -2147205101, customErrorMessage);
        }

        /// <summary>
        /// True only while one of the AddTestRecord overloads is running. The finally blocks reset
        /// it to false even when Add throws.
        /// </summary>
        protected bool IsAddingTestRecord
        {
            get;
            set;
        }

        /// <summary>
        /// Method for Initialising the test. The overridden class in the specific tests
        /// would have the relevent tests which would need to be performed before 
        /// starting the test.
        /// </summary>
        protected virtual void TestInitialize()
        {
            // Any failure here is swallowed, including a failed Reset. If the TestResults
            // construction itself fails, mTestResults keeps its earlier value, which may be null.
            try
            {
                mTestResults = new TestResults(InternalTestType.Legacy, ErrorLog);

                IsAddingTestRecord = false;

                TestScope.Reset();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Method to implement final specific tests before the test ends.
        /// </summary>
        protected virtual void TestFinalize()
        {
            TestScope.Reset();
        }

        /// <summary>
        /// Method to add a Test Result to the test sequence.
        /// </summary>
        /// <param name="parameter"> Test parameter</param>
        /// <param name="isSuccessful">True = Test Passed, False = Test Fail</param>
        /// <param name="customErrorCode">Custom Error Code on Test Failure</param>
        /// <param name="customErrorMessage">Custom Error Message on Test Failure</param>
        /// <returns></returns>
        virtual protected int AddTestRecord(string parameter, bool isSuccessful, int customErrorCode, string customErrorMessage)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Method to add a Test Result to the test sequence
        /// </summary>
        /// <returns>New test record but actually the index of the test record in the collection.</returns>
        protected int AddTestRecord(string manufacturingNumber, int slot, string parameterName, bool isSuccessful, double temperature, int customCode, string customMessage)
        {
            IsAddingTestRecord = true;
            try
            {
                // A pass/fail result is stored as the measured value 1.0 for pass and 0.0 for
                // fail.
                var rt = new InstrumentTestRecord(TestScope.ModelNumber, TestScope.SerialNumber, manufacturingNumber, slot, parameterName, isSuccessful ? 1.0 : 0.0, temperature) { CustomErrorCode = customCode, CustomErrorMessage = customMessage, IsInformational = false };
                return mTestResults.Add(rt);
            }
            finally
            {
                IsAddingTestRecord = false;
            }
        }

        /// <summary>
        /// Method to add a Test Result to the test sequence
        /// </summary>
        /// <returns>New test record but actually the index of the test record in the collection.</returns>
        protected int AddTestRecord(string manufacturingNumber, int slot, string parameterName, double measuredValue, double temperature, int customCode, string customMessage, bool isInformational)
        {
            IsAddingTestRecord = true;
            try
            {
                var rt = new InstrumentTestRecord(TestScope.ModelNumber, TestScope.SerialNumber, manufacturingNumber, slot, parameterName, measuredValue, temperature) { CustomErrorCode = customCode, CustomErrorMessage = customMessage, IsInformational = isInformational };
                return mTestResults.Add(rt);
            }
            finally
            {
                IsAddingTestRecord = false;
            }
        }

        /// <summary>
        /// Method to add a Test Result to the test sequence
        /// </summary>
        /// <returns>New test record but actually the index of the test record in the collection.</returns>
        protected int AddTestRecord(string manufacturingNumber, int slot, string parameterName, double measuredValue, double temperature, double upperLimit, double lowerLimit, string units, bool isInclusiveLimits, bool isAddLimitMessage, int customCode, string customMessage, bool isInformational)
        {
            IsAddingTestRecord = true;
            try
            {
                var rt = new InstrumentTestRecord(TestScope.ModelNumber, TestScope.SerialNumber, manufacturingNumber, slot, parameterName, measuredValue, temperature) { UpperLimit = upperLimit, LowerLimit = lowerLimit, Units = units, IsInclusiveLimits = isInclusiveLimits, IsAddLimitsErrorMessage = isAddLimitMessage, CustomErrorCode = customCode, CustomErrorMessage = customMessage, IsInformational = isInformational };
                return mTestResults.Add(rt);
            }
            finally
            {
                IsAddingTestRecord = false;
            }
        }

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
            // Reads a fixed A-bus measurement and takes element [4] of the returned array. The
            // other arguments are passed as given.
            measurement = driver.IsSimulated ? simulatedResult : driver.GetModuleService(model).MeasureABus(detector, 800, 1, 1, 5)[4];
            return measurement;
        }

        /// <summary>
        /// Method to implement the settings for the particular parameter if it exists in the
        /// particular test of not.
        /// </summary>
        /// <param name="settings">Dictionary of settings</param>
        /// <param name="name">Name of the Test Parameter</param>
        /// <param name="defaultValue">Default value of the parameter</param>
        /// <param name="value">Value to be set for the Test Parameter</param>
        protected void ParseSetting(object settings, string name, double defaultValue, out double value)
        {
            var dict = settings as Dictionary<string, object>;
            if ((null != dict) && dict.ContainsKey(name))
            {
                var o = dict[name];
                if (o is double)
                {
                    value = (double)o;
                }
                else
                {
                    // Parsed with the invariant culture, so "1.5" works in any locale and "1,5"
                    // does not. Text that cannot be parsed throws FormatException.
                    value = double.Parse(o.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                value = defaultValue;
            }
        }

        /// <summary>
        /// Method to implement the settings for the particular parameter if it exists in the
        /// particular test of not.
        /// </summary>
        /// <param name="settings">Dictionary of settings</param>
        /// <param name="name">Name of the Test Parameter</param>
        /// <param name="defaultValue">Default value of the parameter</param>
        /// <param name="value">Value to be set for the Test Parameter</param>
        protected void ParseSetting(object settings, string name, int defaultValue, out int value)
        {
            var dict = settings as Dictionary<string, object>;
            if ((null != dict) && dict.ContainsKey(name))
            {
                var o = dict[name];
                if (o is int)
                {
                    value = (int)o;
                }
                else
                {
                    // Unlike the double and float overloads, this uses the current culture and
                    // default integer style.
                    value = int.Parse(o.ToString());
                }
            }
            else
            {
                value = defaultValue;
            }
        }

        /// <summary>
        /// Method to implement the settings for the particular parameter if it exists in the
        /// particular test of not.
        /// </summary>
        /// <param name="settings">Dictionary of settings</param>
        /// <param name="name">Name of the Test Parameter</param>
        /// <param name="defaultValue">Default value of the parameter</param>
        /// <param name="value">Value to be set for the Test Parameter</param>
        protected void ParseSetting(object settings, string name, float defaultValue, out float value)
        {
            var dict = settings as Dictionary<string, object>;
            if ((null != dict) && dict.ContainsKey(name))
            {
                var o = dict[name];
                if (o is float)
                {
                    value = (float)o;
                }
                else
                {
                    value = float.Parse(o.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                value = defaultValue;
            }
        }

        /// <summary>
        /// Method to implement the settings for the particular parameter if it exists in the
        /// particular test of not.
        /// </summary>
        /// <param name="settings">Dictionary of settings</param>
        /// <param name="name">Name of the Test Parameter</param>
        /// <param name="defaultValue">Default value of the parameter</param>
        /// <param name="value">Value to be set for the Test Parameter</param>
        protected void ParseSetting(object settings, string name, bool defaultValue, out bool value)
        {
            var dict = settings as Dictionary<string, object>;
            if ((null != dict) && dict.ContainsKey(name))
            {
                var o = dict[name];
                if (o is bool)
                {
                    value = (bool)o;
                }
                else if (o is int)
                {
                    // A number is accepted as a bool: any nonzero value is true.
                    value = (int)o != 0 ? true : false;
                }
                else if ((!bool.TryParse(o.ToString(), out value)))
                {
                    // Text other than "true" or "false" is read as an integer, so "1" becomes true
                    // and "0" false. Any other text throws FormatException.
                    value = int.Parse(o.ToString()) != 0 ? true : false;
                }
            }
            else
            {
                value = defaultValue;
            }
        }

        /// <summary>
        /// Method to implement the settings for the particular parameter if it exists in the
        /// particular test of not.
        /// </summary>
        /// <param name="settings">Dictionary of settings</param>
        /// <param name="name">Name of the Test Parameter</param>
        /// <param name="defaultValue">Default value of the parameter</param>
        /// <param name="value">Value to be set for the Test Parameter</param>
        protected void ParseSetting(object settings, string name, string defaultValue, out string value)
        {
            var dict = settings as Dictionary<string, object>;
            if ((null != dict) && dict.ContainsKey(name))
            {
                var o = dict[name];
                // A key whose value is null would throw NullReferenceException here; the other
                // overloads do the same.
                value = o.ToString();
            }
            else
            {
                value = defaultValue;
            }
        }

        protected void ParseSetting(object settings, TestSets defaultValue, out TestSets value)
        {
            var dict = settings as Dictionary<string, object>;
            if ((null != dict) && dict.ContainsKey(KEY_TEST_SET))
            {
                var o = dict[KEY_TEST_SET];
                // Enum.Parse is case sensitive here, so the value must match a TestSets name
                // exactly, or be a number.
                value = (TestSets)Enum.Parse(typeof(TestSets), o.ToString());
            }
            else
            {
                value = defaultValue;
            }
        }
        #endregion Private Methods

        #region Fields
        /// <summary>
        /// Lock for current message and progress queries
        /// </summary>
        protected readonly object mLock = new object();
        private ThreadWrapper mThread;
        private int mCurrentProgress;
        private string mCurrentMessage;
        protected TestSets mTestSet;
        protected ITestResults mTestResults;
        #endregion Fields
        
        /// <summary>
        /// Objects derived from AbstractTest must implements this method which contains the work of the test.
        /// </summary>
        protected abstract void Execute();
        #region Private Methods

        /// <summary>
        /// Method to update the Test Status.
        /// </summary>
        /// <param name="status">Type of Status</param>
        /// <param name="progress"> progress in %</param>
        /// <param name="message"> Message on the current Status </param>
        private void UpdateStatus(TestStatus status, int progress, string message)
        {
            // Status, progress and message change together under mLock, so WaitUntilComplete never
            // sees a mix of old and new values.
            lock (mLock)
            {
                Status = status;
                mCurrentProgress = progress;
                mCurrentMessage = message;
            }
        }

        #endregion
    }
}
