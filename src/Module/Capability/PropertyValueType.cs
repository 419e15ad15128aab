/*
 * Names the data types a capability property value can take, each with a Description text; members
 * count up from 0, PvtBoolean through PvtString.
 */
using Keysight.ModularInstruments.Utility;

using System.Reflection;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Module.Capability
{
    [ComVisible( true )]
    [Obfuscation( Exclude = true )]
    public enum PropertyValueType
    {
        [Description( "Boolean" )]
        PvtBoolean,

        /// <summary>
        /// Its Description is IntByte, not Byte.
        /// </summary>
        [Description( "IntByte" )]
        PvtByte,

        [Description( "Int16" )]
        PvtInt16,

        [Description( "Int32" )]
        PvtInt32,

        [Description( "Int64" )]
        PvtInt64,

        [Description( "Single" )]
        PvtSingle,

        [Description( "Double" )]
        PvtDouble,

        [Description( "String" )]
        PvtString,

    };
}
