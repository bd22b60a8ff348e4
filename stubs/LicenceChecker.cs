// Stand-in for the maker's licence validation, which can't be had here: it always refuses.
namespace EBI.Common.LicenceValid
{
    public static class LicenceChecker
    {
        public static bool IsLicenceValid(out string error)
        {
            error = "no licence server here (stand-in, always refuses)";
            return false;
        }
    }
}
