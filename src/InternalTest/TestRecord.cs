/*
 * Base record for one test measurement. It stores a value and its limits and derives pass or fail,
 * the error code and the readable message from them. IsPass drives Code, PrefixedErrorMessage and
 * Message, and Message fills the ErrorMessageFormatter supplied by the subclass with model, slots
 * and the built text.
 */
using System;
using System.Globalization;
using System.Text;

namespace Keysight.ModularInstruments.Core.InternalTest
{
    public abstract class TestRecord : Keysight.ModularInstruments.InternalTest.ITestRecord
    {
        private const string INFORMATIONAL_MESSAGE_PREFIX = "INFO";
        private const int PASS = 1;
        private const int FAIL = 0;
        private const int DEFAULT_ERROR_CODE = -2147205102;

        protected TestRecord(string parameter, object measuredValue, double measuredTemperature)
        {
            Parameter = parameter;
            MeasuredValue = measuredValue;
            // Temperature is kept to one decimal place.
            MeasuredTemperature = Math.Round(measuredTemperature, 1);
            LowerLimit = PASS;
            UpperLimit = PASS;
            Units = String.Empty;
            IsInclusiveLimits = true;
            IsAddLimitsErrorMessage = false;
            CustomErrorCode = DEFAULT_ERROR_CODE;
            CustomErrorMessage = String.Empty;
            IsInformational = false;
        }

        protected TestRecord(string parameter, object measuredValue)
            : this(parameter, measuredValue, 0)
        {
        }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public string ManufacturingNumber { get; set; }

        public string ErrorMessageFormatter { get; set; }

        public string Units { get; set; }

        public int CustomErrorCode { get; set; }

        public string CustomErrorMessage { get; set; }

        /// <summary>
        /// Produces text only for a failing record that has a custom message. Informational records
        /// get an 'INFO ' prefix.
        /// </summary>
        public virtual string PrefixedErrorMessage
        {
            get
            {
                var message = "";
                if (!IsPass && !String.IsNullOrEmpty(CustomErrorMessage))
                {
                    if (IsInformational)
                        message = INFORMATIONAL_MESSAGE_PREFIX + " ";
                    message += CustomErrorMessage;
                }

                return message;
            }
        }

        public bool IsAddLimitsErrorMessage { get; set; }

        /// <summary>
        /// Model(SN:x), with ' MN:y' added inside the parentheses when a manufacturing number is
        /// set.
        /// </summary>
        public virtual string Id
        {
            get
            {
                if (String.IsNullOrEmpty(ManufacturingNumber))
                    return Model + "(SN:" + SerialNumber + ")";
                return Model + "(SN:" + SerialNumber + " MN:" + ManufacturingNumber + ")";
            }
        }

        public Keysight.ModularInstruments.InternalTest.ISlots Slots { get; set; }

        public string Parameter { get; set; }

        public bool IsInclusiveLimits { get; set; }

        public double LowerLimit { get; set; }

        public double UpperLimit { get; set; }

        private double mMeasuredValue;
        public object MeasuredValue
        {
            get { return mMeasuredValue; }
            set
            {
                // Null becomes NaN, which IsPass treats as a failure.
                if (value == null)
                    mMeasuredValue = double.NaN;
                else
                    mMeasuredValue = Math.Round(Convert.ToDouble(value), 3);
            }
        }

        public double MeasuredTemperature { get; set; }

        /// <summary>
        /// Zero when the record passes, CustomErrorCode otherwise.
        /// </summary>
        public virtual int Code
        {
            get
            {
                if (!IsPass)
                    return CustomErrorCode;
                return 0;
            }
        }

        public virtual string Message
        {
            get
            {
                var message = String.Empty;
                if (!IsPass)
                {
                    var sb = new StringBuilder();
                    if (IsAddLimitsErrorMessage)
                    {
                        // For example, inclusive limits 0 and 5 with units V give '[0, 5] V';
                        // exclusive limits with no units give '(0, 5)' after Trim.
                        var limits = IsInclusiveLimits ? "[{0}, {1}] {2}" : "({0}, {1}) {2}";
                        limits = String.Format(CultureInfo.InvariantCulture, limits, LowerLimit, UpperLimit, Units).Trim();
                        if (Units == String.Empty)
                            sb.AppendFormat(CultureInfo.InvariantCulture, "Parameter {0} measured {1:N2} which is outside the limits {2}.", Parameter, MeasuredValue, limits);
                        else
                            sb.AppendFormat(CultureInfo.InvariantCulture, "Parameter {0} measured {1:N2} {2} which is outside the limits {3}.", Parameter, MeasuredValue, Units, limits);
                    }

                    var tmpMessage = PrefixedErrorMessage;
                    if (!String.IsNullOrEmpty(tmpMessage))
                    {
                        if (sb.Length > 0)
                            sb.Append(" ");
                        sb.Append(tmpMessage);
                    }

                    // If there is neither limit text nor a custom message, nothing is formatted,
                    // so such a failure still has an empty Message. Example: model M, slots [2]
                    // and the module template give 'Module M in slot [2]: Parameter ...'.
                    if (sb.Length > 0)
                        message = String.Format(CultureInfo.InvariantCulture, ErrorMessageFormatter, Model, Slots, sb);
                }
                return message;
            }
        }

        public virtual bool IsPass
        {
            get
            {
                // NaN compares false against every limit, so the limit checks alone would let it
                // pass; starting from IsNaN makes it fail. Exclusive limits reject a value equal
                // to a limit: with (0, 1), a value of 1 fails.
                var isPass = !double.IsNaN(mMeasuredValue);
                if (IsInclusiveLimits)
                {
                    if ((mMeasuredValue < LowerLimit) || (mMeasuredValue > UpperLimit))
                        isPass = false;
                }
                else if ((mMeasuredValue <= LowerLimit) || (mMeasuredValue >= UpperLimit))
                    isPass = false;
                return isPass;
            }
        }

        public bool IsInformational { get; set; }
    }
}
