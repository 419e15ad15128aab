/*
 * Holds one node of saved settings, made of a name, property values by ID and child nodes, marked
 * for data contract serialization.
 */
using Keysight.ModularInstruments.Core.Utility;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Keysight.ModularInstruments.Core.Settings
{
    [DataContract]
    public class SettingsMomento : ISettingsMomento
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember(Name = "Properties")]
        Dictionary<uint, object> mProperties;
        /// <summary>
        /// Created on first access, so a deserialized instance whose field stayed null still
        /// returns an empty dictionary.
        /// </summary>
        public System.Collections.Generic.IDictionary<uint, object> Properties
        {
            get { return mProperties ?? (mProperties = new Dictionary<uint, object>()); }
        }

        [DataMember(Name = "SubNodes")]
        List<ISettingsMomento> mSubNodes;
        public System.Collections.Generic.ICollection<ISettingsMomento> SubNodes
        {
            get { return mSubNodes ?? (mSubNodes = new List<ISettingsMomento>()); }
        }
    }
}
