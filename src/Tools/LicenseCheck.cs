using System;
using Protection;

namespace Tools
{
    /// <summary>
    /// The licence check. It runs the native protection through ProtectionGuard; nothing in
    /// managed code sets canuse, so without the native library the check refuses.
    /// </summary>
    static class LicenseCheck
    {
        public static bool canuse = false;

        public static bool CanUse()
        {
            try
            {
                ProtectionGuard.LoadNativeModule();
                ProtectionGuard.EnsureNativeLoaded();
            }
            catch (DllNotFoundException)
            {
                // The native library is not installed; canuse stays false.
            }
            if (!canuse)
                ProtectionGuard.ShowLockMessage();
            ProtectionGuard.ReportState(canuse);
            return canuse;
        }
    }
}
