namespace Keysight.ModularInstruments.Core.Module
{
}
