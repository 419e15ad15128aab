/*
 * Declares one public delegate type that takes no arguments and returns nothing.
 */
namespace Keysight.ModularInstruments.Core.Flash
{
	public delegate void EndFlashDmaRead();
}
