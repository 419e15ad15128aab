using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// Base of objects whose properties are set first and written to the hardware later by Apply.
    /// Property setters record each real change as pending; Apply validates and then clears it.
    /// </summary>
    public abstract class SettingsBase : ICoreSettings
    {
        /// <summary>
        /// Logger used for diagnostics.
        /// </summary>
        protected ILogger mLogger = LogManager.RootLogger;

        /// <summary>
        /// True while a property change waits for Apply.
        /// </summary>
        private bool mPropertyChangePending;

        /// <summary>
        /// Gets the error log that setters and Validate report through.
        /// </summary>
        public IErrorLog ErrorLog { get; protected set; }

        /// <summary>
        /// Gets or sets whether garbage collection speed optimization is enabled.
        /// </summary>
        public bool GcSpeedOptimizationEnabled { get; set; }

        /// <summary>
        /// Gets whether any property change is waiting for Apply.
        /// </summary>
        public virtual bool AnyPropertyChangePending
        {
            get { return mPropertyChangePending; }
        }

        /// <summary>
        /// Applies the pending property changes.
        /// </summary>
        public virtual void Apply()
        {
            Apply(false);
        }

        /// <summary>
        /// Validates the settings and clears the pending changes. Without forceApply nothing is
        /// done when no change is pending. If Validate throws, the changes stay pending.
        /// Derived classes that write hardware override this, write their properties and then
        /// call the base method.
        /// </summary>
        /// <param name="forceApply">true to apply even when no change is pending.</param>
        public virtual void Apply(bool forceApply)
        {
            if (!forceApply && !AnyPropertyChangePending)
            {
                return;
            }
            Validate();
            mPropertyChangePending = false;
        }

        /// <summary>
        /// Checks the combination of settings; reports a conflict through ErrorLog. Does nothing
        /// by default.
        /// </summary>
        public virtual void Validate()
        {
        }

        /// <summary>
        /// Resets the register values to their defaults and then the properties.
        /// </summary>
        public virtual void Reset()
        {
            ResetDefaultRegValues();
            ResetProperties();
        }

        /// <summary>
        /// Sets all properties to their defaults. Does nothing by default.
        /// </summary>
        public virtual void ResetProperties()
        {
        }

        /// <summary>
        /// Sets the register shadow values to their defaults. Does nothing by default.
        /// </summary>
        public virtual void ResetDefaultRegValues()
        {
        }

        /// <summary>
        /// Stores value in field and marks propertyId pending, but only when the value differs
        /// from the field.
        /// </summary>
        /// <returns>true if the value changed.</returns>
        protected bool SetIfPropertyChanged<T>(ref T field, T value, Enum propertyId)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            SetPropertyChangePending(propertyId);
            return true;
        }

        /// <summary>
        /// Marks a change of the property propertyId as waiting for Apply. Only whether some
        /// change waits is kept, not which property changed.
        /// </summary>
        protected void SetPropertyChangePending(Enum propertyId)
        {
            mPropertyChangePending = true;
        }
    }
}
