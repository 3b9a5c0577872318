// Stand-in for the licence service (Zalbemex.Licensing). The real service cannot be had, so this
// one refuses every key: every check reports a failed licence, and confirming or verifying throws.
using System;

namespace Zalbemex.Licensing
{
    public class LicenseInfo
    {
        internal LicenseInfo()
        {
        }
    }

    public static class LicenseManager
    {
        public static LicenseInfo CheckLicense(string key, bool reload, bool disableUI)
        {
            return new LicenseInfo();
        }

        /// <summary>
        /// A refused check: _ISLICENSECHECKFAILED is true, every other property false.
        /// </summary>
        public static object GetProperty(LicenseInfo info, string name)
        {
            return name == "_ISLICENSECHECKFAILED";
        }

        public static void ConfirmLicense(string key)
        {
            throw new UnauthorizedAccessException("The licence cannot be confirmed.");
        }

        public static void VerifyLicense(string key)
        {
            throw new UnauthorizedAccessException("The licence is not valid.");
        }
    }
}
