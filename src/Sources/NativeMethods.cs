/*
 * Declares the cdecl entry points of the native mDNS library. Init returns the context every other
 * call takes. StartBrowse and ResolveName return per-operation handles that StopBrowse and
 * StopResolve end. Close releases the context.
 */
using System;
using System.Runtime.InteropServices;

namespace CALDEZO.mDNS
{
    internal sealed class NativeMethods
    {
        #region Constants
        /// <summary>
        /// P/Invoke loads this library at the first call, so a missing DLL fails there and not at
        /// startup.
        /// </summary>
        private const string DllName = "mDNSDLL.dll";
        #endregion

        #region Methods
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr mDNSDLL_Init(out mStatus status);

        /// <summary>
        /// The delegate becomes a native function pointer; it must stay referenced for as long as
        /// browsing runs, which mDNSBrowser does by holding it in a field.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr mDNSDLL_StartBrowse(IntPtr context, [In, MarshalAs(UnmanagedType.LPStr)] string type, [In, MarshalAs(UnmanagedType.LPStr)] string domain, BrowseCallback callback, out mStatus status);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern mStatus mDNSDLL_StopBrowse(IntPtr browseContext);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr mDNSDLL_ResolveName(IntPtr context, [In, MarshalAs(UnmanagedType.LPStr)] string name, ResolveCallback callback, IntPtr callbackContext, out mStatus status);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern mStatus mDNSDLL_StopResolve(IntPtr context, IntPtr resolveContext);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void mDNSDLL_Close(IntPtr context);
        #endregion
    }
}
