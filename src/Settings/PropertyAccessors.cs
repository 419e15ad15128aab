/*
 * Saves, compares and restores an object's settings as a tree of momentos. A PropertyAccessors set
 * holds typed getter and setter pairs keyed by numeric ID, plus child settings nodes. SaveState
 * writes one momento whose SubNodes hold the base-class momento first and then one momento per
 * child in Add order, and whose Properties map each ID to its current value. CheckState and
 * RecallState walk a momento in that same layout, so they need one written by an accessor set
 * built with the same children in the same order. InheritanceAwarePropertyAccessors fills the
 * base-class slot from a second set over the base type.
 */
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// Wraps one property as an untyped get and set, and keeps a static registry of the property
    /// types seen; because the registry lives in this non-generic base, every generic accessor type
    /// shares it.
    /// </summary>
    public abstract class AbstractPropertyAccessor : IPropertyAccessor
    {
        public abstract object GetValue();
        public abstract void SetValue(object o);

        /// <summary>
        /// Created on the first AddValueType call and null until then.
        /// </summary>
        static HashSet<Type> mKnownTypes;

        /// <summary>
        /// A HashSet keeps each type once, so registering the same type from many accessors leaves
        /// a single entry.
        /// </summary>
        public static void AddValueType(Type type)
        {
            if (mKnownTypes == null)
                mKnownTypes = new HashSet<Type>();

            mKnownTypes.Add(type);
        }

        /// <summary>
        /// Returns a new array, which is empty when no accessor has been built yet.
        /// </summary>
        public static Type[] GetValueTypes()
        {
            if (mKnownTypes == null)
                return new Type[] { };

            return mKnownTypes.ToArray();
        }
    }

    /// <summary>
    /// Binds a getter and a setter delegate to one fixed target so the property can be read and
    /// written as object.
    /// </summary>
    public class PropertyAccessor<TClass, TPropertyType>
        : AbstractPropertyAccessor
    {
        private TClass mTarget;
        private Func<TClass, TPropertyType> mGetter;
        private Action<TClass, TPropertyType> mSetter;

        public PropertyAccessor(TClass target, Func<TClass, TPropertyType> getter, Action<TClass, TPropertyType> setter)
        {
            mTarget = target;
            mGetter = getter;
            mSetter = setter;

            // Every construction records the property type in the shared registry.
            AddValueType(typeof(TPropertyType));
        }

        public override object GetValue()
        {
            return mGetter(mTarget);
        }

        public override void SetValue(object o)
        {
            // The cast unboxes a value type, so o must box exactly TPropertyType, and a null for a
            // value type throws.
            mSetter(mTarget, (TPropertyType)o);
        }
    }
    
    /// <summary>
    /// Holds the accessors and child nodes for one target; mTag becomes the Name of the saved
    /// momento.
    /// </summary>
    public class PropertyAccessors<TClass>
    {
        protected readonly TClass mTarget;
        protected string mTag;
        /// <summary>
        /// Keyed by the caller's property ID, which is also the key in a momento's Properties.
        /// </summary>
        protected Dictionary<uint, PropertyAccess> mPropertyAccessors = new Dictionary<uint, PropertyAccess>();
        /// <summary>
        /// Child nodes are saved, checked and recalled by position, so their Add order is part of
        /// the momento layout.
        /// </summary>
        protected List<IRecallableSettings> mSubNodes = new List<IRecallableSettings>();

        public PropertyAccessors(TClass target, string tag)
        {
            mTarget = target;
            mTag = tag;
        }

        /// <summary>
        /// Registers with Normal priority and no permissions, so CheckState reports any change to
        /// this property.
        /// </summary>
        public void Add<TPropertyType>(uint ID, string name, Func<TClass, TPropertyType> getter, Action<TClass, TPropertyType> setter)
        {
            Add<TPropertyType>(ID, name, getter, setter, PropertyAccessPriority.Normal, PropertyAccessPermission.None);
        }

        public void Add<TPropertyType>(uint ID, string name, Func<TClass, TPropertyType> getter, Action<TClass, TPropertyType> setter, PropertyAccessPriority propertyAccessPriority, PropertyAccessPermission propertyAccessPermission)
        {
            PropertyAccess pa = new PropertyAccess(name, new PropertyAccessor<TClass, TPropertyType>(mTarget, getter, setter), propertyAccessPriority, propertyAccessPermission);
            // Dictionary.Add throws on an ID that is already registered.
            mPropertyAccessors.Add(ID, pa);
        }

        public void Add(IRecallableSettings recallableSettings)
        {
            mSubNodes.Add(recallableSettings);
        }

        public void SaveState(out ISettingsMomento momento)
        {
            momento = new SettingsMomento();

            ISettingsMomento momentoBaseClass;
            // The base-class momento is added first even when there is no base state, so
            // SubNodes[0] is always the base slot; for example, two children give a SubNodes count
            // of 3.
            SaveBaseClassState(out momentoBaseClass);
            momento.SubNodes.Add(momentoBaseClass);

            foreach (var subNode in mSubNodes)
            {
                ISettingsMomento subMomento;

                subNode.SaveState(out subMomento);

                momento.SubNodes.Add(subMomento);
            }

            // Each value is stored as read, boxed, under its ID.
            foreach (var setting in mPropertyAccessors)
            {
                object o = setting.Value.Accessor.GetValue();
                momento.Properties.Add(setting.Key, o);
            }

            momento.Name = mTag;
        }
        
        public void CheckState(ISettingsMomento referenceMomento, Context context, ICollection<COMException> errors)
        {
            // With an unknown context no comparison is made and errors stays unchanged.
            if (context == Context.Unknown)
                return;

            var subNodeMomentos = referenceMomento.SubNodes;

            // Index 0 is the base-class slot that SaveState writes.
            var momentoBaseClass = subNodeMomentos.ElementAt(0);
            CheckBaseClassState(momentoBaseClass, context, errors);

            // Count - 1 children follow the base slot, and child i is compared with SubNodes[i +
            // 1].
            for (int i = 0; i < subNodeMomentos.Count - 1; i++)
            {
                var momentoSubNode = subNodeMomentos.ElementAt(i + 1);
                mSubNodes[i].CheckState(momentoSubNode, context, errors);
            }

            foreach (var referenceSetting in referenceMomento.Properties)
            {
                PropertyAccess pa;
                // The lookup relies on every saved ID being registered on this accessor set.
                mPropertyAccessors.TryGetValue(referenceSetting.Key, out pa);

                // Compares the boxed values, a null like any other value. Only properties without
                // ChangeableInScenario add a ListException when their value differs.
                if (!Equals(pa.Accessor.GetValue(), referenceSetting.Value))
                {
                    if (0 == (pa.PropertyAccessPermission & PropertyAccessPermission.ChangeableInScenario))
                    {
                        string s = string.Format("'{0}' is not allowed to change in the List.", pa.Name);
                        errors.Add(new ListException(s));
                    }
                }
            }
        }

        /// <summary>
        /// Restores the base class first, then the children, then its own properties, so its own
        /// property setters run after all nested state is back.
        /// </summary>
        public void RecallState(ISettingsMomento momento)
        {
            var subNodeMomentos = momento.SubNodes;

            var momentoBaseClass = subNodeMomentos.ElementAt(0);
            RecallBaseClassState(momentoBaseClass);

            for (int i = 0; i < subNodeMomentos.Count - 1; i++)
            {
                var momentoSubNode = subNodeMomentos.ElementAt(i + 1);
                mSubNodes[i].RecallState(momentoSubNode);
            }

            // Three passes over the saved properties set every Normal property before any Higher
            // one, and Higher before Highest, whatever their order in the dictionary; a priority
            // outside these three is never written here.
            PropertyAccessPriority[] orderedPriority = new PropertyAccessPriority[]
            { 
                PropertyAccessPriority.Normal, 
                PropertyAccessPriority.Higher, 
                PropertyAccessPriority.Highest 
            };

            foreach (var prio in orderedPriority)
            {
                foreach (var setting in momento.Properties)
                {
                    PropertyAccess pa;
                    mPropertyAccessors.TryGetValue(setting.Key, out pa);

                    if (pa.PropertyAccessPriority == prio)
                        pa.Accessor.SetValue(setting.Value);
                }
            }
        }

        /// <summary>
        /// By default the base slot is an empty momento and the default check and recall ignore it;
        /// InheritanceAwarePropertyAccessors overrides all three.
        /// </summary>
        protected virtual void SaveBaseClassState(out ISettingsMomento momento)
        {
            momento = new SettingsMomento();
        }
        protected virtual void CheckBaseClassState(ISettingsMomento referenceMomento, Context context, ICollection<COMException> errors)
        {
        }
        protected virtual void RecallBaseClassState(ISettingsMomento momento)
        {
        }


        /// <summary>
        /// One registered property: its accessor, the name used in CheckState messages, its recall
        /// priority and its permission flags.
        /// </summary>
        protected class PropertyAccess
        {
            public IPropertyAccessor Accessor { get; private set; }
            public string Name { get; private set; }
            public PropertyAccessPriority PropertyAccessPriority { get; private set; }
            public PropertyAccessPermission PropertyAccessPermission { get; private set; }

            public PropertyAccess(string name, IPropertyAccessor accessor, PropertyAccessPriority propertyAccessPriority, PropertyAccessPermission propertyAccessPermission)
            {
                Name = name;
                Accessor = accessor;
                this.PropertyAccessPriority = propertyAccessPriority;
                this.PropertyAccessPermission = propertyAccessPermission;
            }
        }
    }

    /// <summary>
    /// Delegates the base-class slot to a separate accessor set over the same object seen as
    /// BaseClass, so the base's state, with its own base slot and children, nests as SubNodes[0].
    /// </summary>
    public class InheritanceAwarePropertyAccessors<TClass, BaseClass>
        : PropertyAccessors<TClass>
    {
        PropertyAccessors<BaseClass> mBaseClassPropertyAccessors;

        public InheritanceAwarePropertyAccessors(TClass target, string tag, PropertyAccessors<BaseClass> baseClassPropertyAccessors)
            : base(target, tag)
        {
            this.mBaseClassPropertyAccessors = baseClassPropertyAccessors;
        }

        /// <summary>
        /// The base set's whole momento, including its Name and nested nodes, becomes the base
        /// slot.
        /// </summary>
        protected override void SaveBaseClassState(out ISettingsMomento momento)
        {
            mBaseClassPropertyAccessors.SaveState(out momento);
        }
        protected override void CheckBaseClassState(ISettingsMomento referenceMomento, Context context, ICollection<COMException> errors)
        {
            mBaseClassPropertyAccessors.CheckState(referenceMomento, context, errors);
        }
        protected override void RecallBaseClassState(ISettingsMomento momento)
        {
            mBaseClassPropertyAccessors.RecallState(momento);
        }
    }
}
