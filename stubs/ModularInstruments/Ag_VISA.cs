// Stand-in for the VISA constants of the VISA binding (outside assembly, not available here).
namespace Keysight.ModularInstruments
{
    /// <summary>
    /// VISA status codes.
    /// </summary>
    public static class Ag_VISA
    {
        /// <summary>The call succeeded.</summary>
        public const int VI_SUCCESS = 0;

        /// <summary>The VISA library could not be found.</summary>
        public const int VI_ERROR_LIBRARY_NFOUND = unchecked((int)0xBFFF009E);
    }
}
