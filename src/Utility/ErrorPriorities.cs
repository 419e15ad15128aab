/*
 * Ranks errors by severity with gaps: Info 0, Warning 1, Error 5, Fatal 10; only Info has no
 * Description text.
 */
using Keysight.ModularInstruments.Utility;

using System.Reflection;

namespace Keysight.ModularInstruments.Core.Utility
{
    [Obfuscation( Exclude = true )]
    public enum ErrorPriorities
    {
        Info    = 0,
        [DescriptionAttribute( "Warning" )]
        Warning = 1,
        [DescriptionAttribute( "Error" )]
        Error   = 5,
        [DescriptionAttribute( "Fatal" )]
        Fatal   = 10,
    };
}
