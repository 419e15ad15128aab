/*
 * Marks something as Internal or External; Internal is fixed at 0 and External follows as 1, with
 * Description texts matching the names.
 */
using System.Reflection;

using System.Runtime.InteropServices;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Module.Capability
{
    [ComVisible( true )]
    [Obfuscation( Exclude = true )]
    public enum VisibilityType
    {
        [Description( "Internal" )]
        Internal = 0,

        [Description( "External" )]
        External
    };
}
