/*
 * Carries one resolve answer: the handle of the lookup that answered and a four-byte IPv4 address,
 * which mDNS.Resolve turns into an IPAddress.
 */
using System;
using System.Runtime.InteropServices;

namespace CALDEZO.mDNS
{
    internal delegate void ResolveCallback(ResolveEvent e, IntPtr callbackContext);

    [StructLayout(LayoutKind.Sequential)]
    internal struct ResolveEvent
    {
        #region Properties
        public IntPtr resolveContext;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.I1)]
        public byte[] ip;
        #endregion
    }
}
