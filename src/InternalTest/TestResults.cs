/*
 * Collects test records under increasing integer keys and turns them into an overall code, a
 * message, and a CSV-style log that can be saved to a file. GetTestCode picks the first failing
 * non-informational record and remembers its key, which GetTestMessage uses to put that record's
 * message first. The class is its own enumerator over the records, so all enumerations share one
 * position and GetEnumerator resets it. Add, Merge and Clear take a lock; the read methods do not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.InternalTest;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.InternalTest
{
    public class TestResults : Keysight.ModularInstruments.InternalTest.ITestResults, IEnumerator, IEnumerable
    {
        private const int INVALID_INDEX = -1;
        /// <summary>
        /// Ten columns that match DEFAULT_LOG_HEADER. A custom LogFormatter receives the same ten
        /// arguments in this order.
        /// </summary>
        private const string DEFAULT_LOG_FORMAT = "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}";
        private const string DEFAULT_LOG_HEADER = "Code,IsInformational,Id,Slot,ParameterName,IsInclusiveLimits,LowerLimit,UpperLimit,MeasuredValue,MeasuredTemperature";
        private const string LOG_NAME_FORMAT = "{0}_{1}.txt";
        private readonly Keysight.ModularInstruments.InternalTest.InternalTestType mInternalTestType;

        public const string LOG_ROW_DELIMETER = "\r\n";

        public TestResults(Keysight.ModularInstruments.InternalTest.InternalTestType testAs, IErrorLog errorLog)
        {
            // Keys are handed out as ++mIndexCurrentMax, so the first record gets key 0.
            mIndexErrorCodeReturned = INVALID_INDEX;
            mIndexCurrentMax = INVALID_INDEX;
            mInternalTestType = testAs;
            mPosition = INVALID_INDEX;
            Table = new Dictionary<int, Keysight.ModularInstruments.InternalTest.ITestRecord>();
            LogFormatter = DEFAULT_LOG_FORMAT;
            LogHeader = DEFAULT_LOG_HEADER;
            ErrorLog = errorLog;
        }

        private Dictionary<int, Keysight.ModularInstruments.InternalTest.ITestRecord> Table { get; set; }

        public string LogFormatter { get; set; }

        public string LogHeader { get; set; }

        /// <summary>
        /// Returns the code of the first failing, non-informational record found while walking the
        /// table, and records its key. If there is none, it returns 0 and sets the key back to -1.
        /// </summary>
        public int GetTestCode()
        {
            foreach (var record in Table)
            {
                ITestRecord testRecord = record.Value;
                if (testRecord.Code != 0 && !testRecord.IsInformational)
                {
                    mIndexErrorCodeReturned = record.Key;
                    return testRecord.Code;
                }
            }
            mIndexErrorCodeReturned = INVALID_INDEX;
            return 0;
        }

        private string TestPassedMessage
        {
            get
            {
                switch (mInternalTestType)
                {
                    case Keysight.ModularInstruments.InternalTest.InternalTestType.SelfTest:
                        return "Selftest passed";
                    default:
                        return "Test Passed";
                }
            }
        }

        private string LogFileSuffix
        {
            get
            {
                return Description.GetAttribute(mInternalTestType) + "Log";
            }
        }

        private IErrorLog ErrorLog { get; set; }

        public string GetTestMessage()
        {
            var sb = new StringBuilder();
            var overridePass = false;
            // On a pass, the text starts with the passed message, and any other non-empty messages
            // (such as informational ones) follow after a blank line. On a failure, the selected
            // record's message comes first and the others follow, skipping that record.
            if (GetTestCode() == 0)
            {
                overridePass = true;
                sb.Append(TestPassedMessage);
            }
            else if (Table.ContainsKey(mIndexErrorCodeReturned))
                sb.AppendLine(Table[mIndexErrorCodeReturned].Message);
            foreach (var record in Table)
            {
                if (record.Key != mIndexErrorCodeReturned)
                {
                    var testRecord = record.Value;
                    if (!String.IsNullOrEmpty(testRecord.Message))
                    {
                        if (overridePass)
                        {
                            overridePass = false;
                            sb.AppendLine();
                        }
                        sb.AppendLine(testRecord.Message);
                    }
                }
            }
            return sb.ToString();
        }

        public string GetTestLog()
        {
            var result = new StringBuilder();
            if (Table.Count > 0)
            {
                result.AppendLine(LogHeader);
                foreach (var record in Table)
                {
                    ITestRecord testRecord = record.Value;
                    // Non-zero codes are written in hex, and a negative code gives eight hex
                    // digits. Commas in Id become '&' so each row keeps its ten columns. An empty
                    // table yields an empty string with no header.
                    var code = testRecord.Code == 0 ? testRecord.Code.ToString(CultureInfo.InvariantCulture) : String.Format(CultureInfo.InvariantCulture, "0x{0:X}", testRecord.Code);
                    result.AppendLine(String.Format(CultureInfo.InvariantCulture, LogFormatter, code, testRecord.IsInformational ? "Y" : "N", testRecord.Id.Replace(',', '&'), testRecord.Slots, testRecord.Parameter, testRecord.IsInclusiveLimits ? "Y" : "N", testRecord.LowerLimit, testRecord.UpperLimit, testRecord.MeasuredValue, testRecord.MeasuredTemperature));
                }
            }
            return result.ToString();
        }

        public void SaveTestLog(string Model, string SerialNumber)
        {
            try
            {
                var data = GetTestLog();
                // The file name is Model_SerialNumber_ followed by the test type's description,
                // 'Log' and '.txt'.
                var fileName = String.Format(CultureInfo.InvariantCulture, LOG_NAME_FORMAT, Model + "_" + SerialNumber, LogFileSuffix);
                var path = Support.CreateDirectory(true, Model, fileName);
                using (var sw = new StreamWriter(path, false))
                {
                    sw.WriteLine(data);
                }
            }
            catch (Exception error)
            {
                // Write failures go to the error log instead of being thrown to the caller.
                ErrorLog.AddError(new InternalApplicationException("An error occurred writing the test log.", error));
            }
        }
        public int Add(Keysight.ModularInstruments.InternalTest.ITestRecord record)
        {
            lock (mLock)
            {
                // Keys keep rising and are never reused, even after Clear.
                Table.Add(++mIndexCurrentMax, record);
                return mIndexCurrentMax;
            }
        }

        public void Merge(Keysight.ModularInstruments.InternalTest.ITestResults results)
        {
            lock (mLock)
            {
                var src = results as TestResults;
                if (src != null)
                {
                    // Enumeration walks keys from the lowest upward, so Merge relies on the source keys
                    // being contiguous; the source is reset afterwards so it can be enumerated
                    // again.
                    foreach (TestRecord test in src)
                        Add(test);
                    src.Reset();
                }
            }
        }

        /// <summary>
        /// A missing key gives null instead of an exception.
        /// </summary>
        public Keysight.ModularInstruments.InternalTest.ITestRecord this[int index]
        {
            get
            {
                if (Table.ContainsKey(index))
                    return Table[index];
                return null;
            }
        }

        /// <summary>
        /// Does not reset mIndexCurrentMax, so later keys continue from the last key handed out.
        /// </summary>
        public void Clear()
        {
            lock (mLock)
            {
                Table.Clear();
            }
        }

        #region "Enumerator"

        public bool MoveNext()
        {
            mPosition++;
            return mPosition < Table.Count;
        }

        public void Reset()
        {
            mPosition = INVALID_INDEX;
        }

        public object Current
        {
            // Maps the position onto the lowest current key, assuming the keys are contiguous.
            // Example: three Adds (keys 0 to 2), then Clear, then two Adds (keys 3 and 4) give max
            // 4 and count 2, so position 0 reads key 3 and position 1 reads key 4.
            get { return Table[mIndexCurrentMax - Table.Count + 1 + mPosition]; }
        }

        #endregion

        /// <summary>
        /// Returns this instance after resetting it, so every foreach starts at the first record,
        /// but nested enumerations share one position.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }

        private readonly object mLock = new object();
        /// <summary>
        /// Key of the record chosen by the last GetTestCode call, or -1 if none was chosen.
        /// </summary>
        private int mIndexErrorCodeReturned;
        private int mIndexCurrentMax;
        private int mPosition;
    }
}
