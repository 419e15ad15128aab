/*
 * Chooses whether SPI data goes most or least significant bit first.
 */
namespace Keysight.ModularInstruments.Core.Spi
{
    public enum BitOrder
    {
        MsbFirst,
        LsbFirst
    };
}
