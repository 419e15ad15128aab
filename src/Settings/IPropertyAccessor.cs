/*
 * Reads and writes one property value untyped, as object.
 */
namespace Keysight.ModularInstruments.Core.Settings
{
    public interface IPropertyAccessor
    {
        object GetValue( );
        void SetValue( object o );
    }
}
