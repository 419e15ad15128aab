using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// Base of objects whose properties are set first and written to the hardware later by Apply.
    /// Property setters record each real change as pending under its property id (a flags enum
    /// value); Apply validates and then clears the pending set.
    /// </summary>
    public abstract class SettingsBase : ICoreSettings
    {
        /// <summary>
        /// Logger used for diagnostics.
        /// </summary>
        protected ILogger mLogger = LogManager.RootLogger;

        /// <summary>
        /// Pending change bits, one mask per property id enum type, so ids of different enums
        /// (for example a base class and a derived class) never mix.
        /// </summary>
        private readonly Dictionary<Type, ulong> mPendingChanges = new Dictionary<Type, ulong>();

        /// <summary>
        /// Gets the error log that setters and Validate report through.
        /// </summary>
        public IErrorLog ErrorLog { get; protected set; }

        /// <summary>
        /// Gets or sets whether garbage collection speed optimization is enabled. Reset turns it
        /// off through ResetProperties.
        /// </summary>
        public bool GcSpeedOptimizationEnabled { get; set; }

        /// <summary>
        /// Gets whether any property change is waiting for Apply.
        /// </summary>
        public virtual bool AnyPropertyChangePending
        {
            get
            {
                lock (mPendingChanges)
                {
                    foreach (ulong mask in mPendingChanges.Values)
                    {
                        if (mask != 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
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
        /// Derived classes that write hardware override this, write the pending properties and
        /// then call the base method.
        /// </summary>
        /// <param name="forceApply">true to apply even when no change is pending.</param>
        public virtual void Apply(bool forceApply)
        {
            if (!forceApply && !AnyPropertyChangePending)
            {
                return;
            }
            Validate();
            lock (mPendingChanges)
            {
                mPendingChanges.Clear();
            }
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
        /// Marks the property (or every flag set in a combined id) as changed.
        /// </summary>
        protected void SetPropertyChangePending(Enum propertyId)
        {
            Type type = propertyId.GetType();
            lock (mPendingChanges)
            {
                ulong mask;
                mPendingChanges.TryGetValue(type, out mask);
                mPendingChanges[type] = mask | ToBits(propertyId);
            }
        }

        /// <summary>
        /// Gets whether any flag of propertyId is waiting for Apply.
        /// </summary>
        protected bool IsPropertyChangePending(Enum propertyId)
        {
            lock (mPendingChanges)
            {
                ulong mask;
                return mPendingChanges.TryGetValue(propertyId.GetType(), out mask) && (mask & ToBits(propertyId)) != 0;
            }
        }

        /// <summary>
        /// The raw bits of an enum value of any underlying type.
        /// </summary>
        private static ulong ToBits(Enum value)
        {
            switch (value.GetTypeCode())
            {
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return Convert.ToUInt64(value);
                default:
                    return unchecked((ulong)Convert.ToInt64(value));
            }
        }
    }
}
