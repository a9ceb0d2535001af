using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;

namespace CALDEZO.mDNS
{
    /// <summary>
    /// Browser for mDNS records.
    /// </summary>
    public class mDNSBrowser : IDisposable
    {
        #region Delegates
        /// <summary>
        /// Represents the method that processes the OnFound event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void FoundEventHandler(object sender, FoundEventData e);

        /// <summary>
        /// Represents the method that processes the OnLost event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void LostEventHandler(object sender, LostEventData e);
        #endregion

        #region Fields
        private IntPtr mDNSBrowseContext;
        private IntPtr mDNSContext;
        /// <summary>
        /// Held in a field so the delegate handed to native code is not collected while the browse
        /// is active.
        /// </summary>
        private BrowseCallback browseCallbackDelegate;
        private FoundEventHandler onFound;
        private LostEventHandler onLost;
        private string type;
        private string domain;
        /// <summary>
        /// Owner whose context this browser uses. Its Disposed flag tells whether native calls are
        /// still allowed.
        /// </summary>
        private mDNS mDNS;
        private bool disposed;
        #endregion

        #region Events
        /// <summary>
        /// Occurs when an mDNS record with a specified type and domain is first found.
        /// </summary>
        public event FoundEventHandler OnFound
        {
            // Synchronized accessors lock on this instance, so concurrent subscribers do not lose
            // each other's handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                onFound += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                onFound -= value;
            }
        }

        /// <summary>
        /// Occurs when an mDNS record is no longer available.
        /// </summary>
        public event LostEventHandler OnLost
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                onLost += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                onLost -= value;
            }
        }
        #endregion

        #region EventData
        /// <summary>
        /// Data of the OnFound event.
        /// </summary>
        public class FoundEventData
        {
            /// <summary>
            /// Browse key.
            /// </summary>
            public string Key;
            /// <summary>
            /// Name of the service.
            /// </summary>
            public string Name;
            /// <summary>
            /// Domain of the service.
            /// </summary>
            public string Domain;
            /// <summary>
            /// Type of the service.
            /// </summary>
            public string Type;
            /// <summary>
            /// Resolved IP-address of the service.
            /// </summary>
            public IPAddress IPAddress;
            /// <summary>
            /// Port of the service.
            /// </summary>
            public int Port;
            /// <summary>
            /// Contains a list of all TXT-records (name=value) of the service.
            /// </summary>
            public List<string> TXTRecords;
        }

        /// <summary>
        /// Data of the OnLost event.
        /// </summary>
        public class LostEventData
        {
            /// <summary>
            /// Browse key.
            /// </summary>
            public string Key;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The constructor does not start browsing; Start must be called after handlers are
        /// attached.
        /// </summary>
        public mDNSBrowser(IntPtr mDNSContext, string type, string domain, mDNS mDNS)
        {
            this.mDNSContext = mDNSContext;
            this.type = type;
            this.domain = domain;
            this.mDNS = mDNS;
            // The delegate is created once here, so the same instance is passed to native code and
            // kept by the field.
            this.browseCallbackDelegate = new BrowseCallback(this.BrowseCallback);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts the browsing operation.
        /// </summary>
        public void Start()
        {
            // Browsing starts only while both this browser and its owner are open. Otherwise an
            // ObjectDisposedException names whichever one is disposed.
            if (!this.disposed && !this.mDNS.Disposed)
            {
                mStatus status = mStatus.NoError;
                this.mDNSBrowseContext = NativeMethods.mDNSDLL_StartBrowse(this.mDNSContext, type, domain, this.browseCallbackDelegate, out status);
                if (this.mDNSContext == IntPtr.Zero)
                {
                    throw new mDNSException("Could not start browsing. (Returned null pointer)");
                }
                if (status != mStatus.NoError)
                {
                    throw new mDNSException(status, "Could not start browsing.");
                }
            }
            else
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("mDNSBrowser");
                }
                if (this.mDNS.Disposed)
                {
                    throw new ObjectDisposedException("mDNS");
                }
            }
        }

        /// <summary>
        /// Runs on whatever thread native code uses, so handlers must handle their own
        /// synchronization.
        /// </summary>
        private void BrowseCallback(BrowseEvent e)
        {
            if (e.found)
            {
                FoundEventData d = new FoundEventData();
                d.Key = e.key;
                d.Name = e.name;
                d.Type = e.type;
                d.Domain = e.domain;
                // Builds an IPv4 address from the four bytes.
                d.IPAddress = new IPAddress(e.ip);
                d.Port = e.port;
                d.TXTRecords = new List<string>();
                // Each TXT entry is one length character followed by that many characters. For
                // example, txtLen 8 with data [3]"a=1"[3]"b=2" gives "a=1" and "b=2". Zero-length
                // entries are added as empty strings.
                int pos = 0;
                while (pos < e.txtLen)
                {
                    // The character's code is the length, and pos moves past the length character.
                    int len = e.txtData[pos++];
                    // An entry whose declared length runs past txtLen ends parsing; earlier
                    // entries are kept.
                    if (pos + len > e.txtLen)
                    {
                        break;
                    }
                    d.TXTRecords.Add(e.txtData.Substring(pos, len));
                    pos += len;
                }

                if (this.onFound != null)
                {
                    this.onFound(this, d);
                }
            }
            else
            {
                // Lost events carry only the key, so subscribers match it against the Key of an
                // earlier found event.
                LostEventData d = new LostEventData();
                d.Key = e.key;

                if (this.onLost != null)
                {
                    this.onLost(this, d);
                }
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Disposes the object. A stopped browse operation cannot be started again.
        /// </summary>
        ~mDNSBrowser()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the object. A stopped browse operation cannot be started again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object. A stopped browse operation cannot be started again.
        /// </summary>
        /// <param name="disposing">
        /// False, if the garbage collector calls the finalizer.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // StopBrowse is skipped once the owner is disposed, so it is never called after
            // mDNSDLL_Close. Zeroing the handle keeps repeated calls from stopping twice.
            if (this.mDNSBrowseContext != IntPtr.Zero && !this.mDNS.Disposed)
            {
                NativeMethods.mDNSDLL_StopBrowse(this.mDNSBrowseContext);
                this.mDNSBrowseContext = IntPtr.Zero;
            }
            // After this, Start always throws, so a disposed browser cannot be restarted.
            this.disposed = true;
        }
        #endregion
    }
}
