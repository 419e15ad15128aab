/*
 * Numbers log item kinds from 0 in order: register reads and writes, bit field gets and sets,
 * buffer writes and read begin and end marks, and strings.
 */
namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>List of items to log them</summary>
    public enum ItemLogged
    {
        RegRd = 0,
        RegWr,
        RegWrCS,
        BFGetVal,
        BFSetVal,
        BufWr32s,
        BufWr32sCS,
        BufRd32s_beg,
        BufRd32s_end,
        BufWr8s,
        BufWr8sCS,
        BufRd8s_beg,
        BufRd8s_end,
        String,
        StringWithValue
    }
}
