// Stand-in for the VISA resource manager calls of the VISA binding (outside assembly, not available here).
using System.Text;

namespace Keysight.ModularInstruments
{
    /// <summary>
    /// VISA resource manager calls. No VISA library is present, so every call reports
    /// VI_ERROR_LIBRARY_NFOUND and returns no session or resource.
    /// </summary>
    public static class AgVisa32
    {
        /// <summary>Opens the default resource manager.</summary>
        public static int viOpenDefaultRM(out int sesn)
        {
            sesn = 0;
            return Ag_VISA.VI_ERROR_LIBRARY_NFOUND;
        }

        /// <summary>Finds the resources matching an expression; the first one is put in resourceDesc.</summary>
        public static int viFindRsrc(int sesn, string expr, out int findList, out int resourceCount, StringBuilder resourceDesc)
        {
            findList = 0;
            resourceCount = 0;
            return Ag_VISA.VI_ERROR_LIBRARY_NFOUND;
        }

        /// <summary>Puts the next match of a find list in resourceDesc.</summary>
        public static int viFindNext(int findList, StringBuilder resourceDesc)
        {
            return Ag_VISA.VI_ERROR_LIBRARY_NFOUND;
        }

        /// <summary>Closes a session or find list.</summary>
        public static int viClose(int vi)
        {
            return Ag_VISA.VI_ERROR_LIBRARY_NFOUND;
        }
    }
}
