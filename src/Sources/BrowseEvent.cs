/*
 * Describes one browse notification from the native library, laid out in sequence with ANSI
 * strings for marshalling: whether a service appeared or went away, its key, name, domain, type,
 * address, port and raw TXT data.
 */
using System.Runtime.InteropServices;

namespace CALDEZO.mDNS
{
    internal delegate void BrowseCallback(BrowseEvent e);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct BrowseEvent
    {
        #region Properties
        [MarshalAs(UnmanagedType.Bool)]
        public bool found;

        [MarshalAs(UnmanagedType.LPStr)]
        public string key;

        [MarshalAs(UnmanagedType.LPStr)]
        public string name;

        [MarshalAs(UnmanagedType.LPStr)]
        public string domain;

        [MarshalAs(UnmanagedType.LPStr)]
        public string type;

        /// <summary>
        /// Exactly four inline bytes, so only IPv4 addresses arrive here; mDNSBrowser passes them
        /// straight to IPAddress.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.I1)]
        public byte[] ip;

        public ushort port;

        public ushort txtLen;

        [MarshalAs(UnmanagedType.LPStr)]
        public string txtData;
        #endregion
    }
}
