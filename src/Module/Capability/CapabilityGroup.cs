/*
 * Collects the interface names and typed capability properties of one group and renders them as a
 * single XML document. Both collections ignore duplicates and keep insertion order. Properties are
 * held in a list, which fixes the output order, and in a map keyed by Name for lookup. AsXml
 * builds the document once and caches it, and every change made through the Add methods clears
 * that cache so the next call rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Keysight.ModularInstruments.Core.Module.Capability
{
    /// <summary>A group of capability properties for which they all have the same
    /// visibility specification.</summary>
    public class CapabilityGroup
    {
        private readonly List<string> mSupportedInterfaces = new List<string>(5);

        /// <summary>
        /// Holds CapabilityProperty&lt;T&gt; instances of mixed T as object, so AsXml can only use
        /// their ToString. The list and the map always hold the same entries.
        /// </summary>
        private readonly List<Object> mPropertyList = new List<object>();

        private readonly Dictionary<string, Object> mPropertyMap = new Dictionary<string, Object>();

        /// <summary>
        /// Null until AsXml runs, and null again after any change. An empty string is also treated
        /// as missing.
        /// </summary>
        private string mCachedXml = null;

        public void AddSupportInterface(string interfaceName)
        {
            if (!mSupportedInterfaces.Contains(interfaceName))
            {
                mSupportedInterfaces.Add(interfaceName);
                this.mCachedXml = null;
            }
        }

        /// <summary>
        /// A property whose Name is already present is ignored without notice, so the first one
        /// added wins. AddOrReplaceSpecializedProperty is the way to overwrite one.
        /// </summary>
        public void AddSpecializedProperty<T>(CapabilityProperty<T> property) where T:IComparable
        {
            if (!mPropertyMap.ContainsKey(property.Name))
            {
                mPropertyList.Add(property);
                mPropertyMap.Add(property.Name, property);
                mCachedXml = null;
            }
        }

        public void AddOrReplaceSpecializedProperty<T>(CapabilityProperty<T> property) where T : IComparable
        {
            if (mPropertyMap.ContainsKey(property.Name))
            {
                // The old entry leaves both collections before the new one is added, so the
                // replacement moves to the end of the output order.
                mPropertyList.Remove(mPropertyMap[property.Name]);
                mPropertyMap.Remove(property.Name);
                mCachedXml = null;
            }
            AddSpecializedProperty<T>(property);
        }

        public CapabilityProperty<T> LookupProperty<T>(string name) where T : IComparable
        {
            if (mPropertyMap.ContainsKey(name))
            {
                // An unknown name returns null. The cast throws InvalidCastException when T
                // differs from the type the property was added with.
                return (CapabilityProperty<T>)mPropertyMap[name];
            }

            return null;
        }

        public bool HasProperty(string name)
        {
            return mPropertyMap.ContainsKey(name);
        }

        public string AsXml()
        {
            if (string.IsNullOrEmpty(mCachedXml))
            {
                var stringBuilder = new StringBuilder();
                using (var output = new StringWriter(stringBuilder))
                {
                    var xmlWriterSettings = new XmlWriterSettings();
                    using (var writer = XmlWriter.Create(output, xmlWriterSettings))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("InstrumentCapability");
                        if (mSupportedInterfaces.Count > 0)
                        {
                            writer.WriteStartElement("General");
                            writer.WriteStartElement("Supported");
                            foreach (string interfaceName in mSupportedInterfaces)
                            {
                                writer.WriteElementString("Interface", interfaceName);
                            }
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                        if (mPropertyList.Count > 0)
                        {
                            writer.WriteStartElement("Specialization");
                            foreach (var prop in mPropertyList)
                            {
                                writer.WriteStartElement("Property");
                                // WriteRaw inserts the fragment without escaping, so each Property
                                // element holds the child elements built by
                                // CapabilityProperty.ToString.
                                writer.WriteRaw(prop.ToString());
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                    }
                 
                    // Read only after the writer has been disposed, so its buffered output has
                    // been flushed into the StringBuilder.
                    mCachedXml = stringBuilder.ToString();
                }
            }
            return mCachedXml;
        }

    } /* CapabilityGroup */
}
