using Keysight.ModularInstruments.Core.Legacy;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.InternalTest;

namespace Keysight.ModularInstruments.Core.InternalTest
{
    /// <summary>
    /// Adds to AbstractTest the slot, manufacturing number and temperature of the primary module,
    /// and fills these into every record.
    /// </summary>
    abstract public class CoreModuleTest : AbstractTest
    {
        #region Constructor
        /// <summary>
        /// Test of the primary module of the instrument. This class is inherited from AbstractTest class.
        /// <param name="instrument">Instrument</param>
        /// <param name="name">Name of the test</param>
        /// <param name="errorLog">Error log</param>
        /// </summary>
        protected CoreModuleTest(IInstrument instrument, string name, IErrorLog errorLog) : base(instrument, name, errorLog)
        {
            // Module is null when the primary module is not an ICoreModule. The accessors below
            // then return -1, an empty string and NaN.
            Module = instrument.PrimaryModule as ICoreModule;
        }

        /// <summary>
        /// Test of the primary module of the instrument. This class is inherited from AbstractTest class.
        /// <param name="instrument">Instrument</param>
        /// <param name="name">Name of the test</param>
        /// <param name="errorLog">Error log</param>
        /// <param name="manufacturingNumber">Manufacturing number of the module under test</param>
        /// <param name="slot">Slot of the module under test</param>
        /// </summary>
        protected CoreModuleTest(IInstrument instrument, string name, IErrorLog errorLog, string manufacturingNumber, int slot) : base(instrument, name, errorLog)
        {
            Module = instrument.PrimaryModule as ICoreModule;
            mSlot = slot;
            mManufacturingNumber = manufacturingNumber;
        }

        #endregion Constructor

        #region Protected/Internal Properties
        protected ICoreModule Module
        {
            get;
            set;
        }

        protected int Slot
        {
            get
            {
                // Looked up lazily only while mSlot is negative. A slot passed to the constructor
                // that is 0 or more is never replaced.
                if (mSlot < 0)
                {
                    mSlot = (null == Module) ? -1 : Module.Slot;
                }
                return mSlot;
            }
        }
        protected string ManufacturingNumber
        {
            get
            {
                // An empty number is looked up again on every call, so it is still filled in if
                // SecureSettings becomes available later.
                if (string.IsNullOrEmpty(mManufacturingNumber))
                {
                    mManufacturingNumber = (null == Module || null == Module.SecureSettings) ? string.Empty : Module.SecureSettings.ManufacturingNumber;
                }
                return mManufacturingNumber;
            }
        }
        #endregion Protected/Internal Properties

        #region Protected Methods
        /// <summary>
        /// Method to add a new test entry record.  Calls the overloaded method to handle the adding of a test record entry.
        /// </summary>
        /// <param name="parameterName">Name of the test parameter</param>
        /// <param name="isSuccessful">Indication if the test was successful.</param>
        /// <param name="customCode">Custom error code based upon the test execution</param>
        /// <param name="customMessage">Custom error message, if any</param>
        /// <returns>Test record index</returns>
        protected override int AddTestRecord(string parameterName, bool isSuccessful, int customCode, string customMessage)
        {
            IsAddingTestRecord = true;
            try
            {
                // Sets the flag and then calls the base overload, which clears it in its own
                // finally. So the flag is already false when this method returns from the inner
                // call.
                return AddTestRecord(ManufacturingNumber, Slot, parameterName, isSuccessful, Temperature, customCode, customMessage);
            }
            finally
            {
                IsAddingTestRecord = false;
            }
        }

        /// <summary>
        /// Method to add a new test entry record.  Calls the overloaded method to handle the adding of a test record entry.
        /// </summary>
        /// <param name="parameterName">Name of the test parameter</param>
        /// <param name="measuredValue">Measured value</param>
        /// <param name="customCode">Custom error code based upon the test execution</param>
        /// <param name="customMessage">Custom error message, if any</param>
        /// <param name="isInformational">Indication if the measurement is just informational - as opposed to a passfail
        /// result of a simple query action.</param>
        /// <returns>Test record index</returns>
        protected int AddTestRecord(string parameterName, double measuredValue, int customCode, string customMessage, bool isInformational)
        {
            IsAddingTestRecord = true;
            try
            {
                return AddTestRecord(ManufacturingNumber, Slot, parameterName, measuredValue, Temperature, customCode, customMessage, isInformational);
            }
            finally
            {
                IsAddingTestRecord = false;
            }
        }

        /// <summary>
        /// Method to add a new test entry record.  Calls the overloaded method to handle the adding of a test record entry.
        /// </summary>
        /// <param name="parameterName">Name of the test parameter</param>
        /// <param name="measuredValue">Measured value</param>
        /// <param name="customCode">Custom error code based upon the test execution</param>
        /// <param name="customMessage">Custom error message, if any</param>
        /// <param name="upperLimit">Measurement upper value</param>
        /// <param name="lowerLimit">Measurement lower value</param>
        /// <param name="units">Units of the measurement</param>
        /// <param name="isInclusiveLimits">True if the limits are inclusive, false otherwise</param>
        /// <param name="isAddLimitMessage">True to include the limit values in the error message.</param>
        /// <param name="isInformational">Indication if the measurement is just informational - as opposed to a passfail
        /// result of a simple query action.</param>
        /// <returns>Test record index</returns>
        protected int AddTestRecord(string parameterName, double measuredValue, double upperLimit, double lowerLimit, string units, bool isInclusiveLimits, bool isAddLimitMessage, int customCode, string customMessage, bool isInformational)
        {
            IsAddingTestRecord = true;
            try
            {
                return AddTestRecord(ManufacturingNumber, Slot, parameterName, measuredValue, Temperature, upperLimit, lowerLimit, units, isInclusiveLimits, isAddLimitMessage, customCode, customMessage, isInformational);
            }
            finally
            {
                IsAddingTestRecord = false;
            }
        }
        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Returns NaN when there is no module or service, or when reading throws, so records are
        /// still written when no temperature is available.
        /// </summary>
        private double Temperature
        {
            get
            {
                try
                {
                    return (null == Module || null == Module.InstrumentService) ? double.NaN : Module.InstrumentService.Temperature;
                }
                catch
                {
                    return double.NaN;
                }
            }
        }

        #endregion Private Methods

        #region Fields

        private string mManufacturingNumber;

        private int mSlot = -1;

        #endregion Fields
    }
}
