using System;
using System.Net;
using System.Threading;

namespace CALDEZO.mDNS
{
    /// <summary>
    /// Browser and resolver for mDNS records.
    /// </summary>
    public class mDNS : IDisposable
    {
        #region Fields
        /// <summary>
        /// Native handle owned by this instance. It is zero after Dispose, and browsers hold a copy
        /// of it.
        /// </summary>
        private IntPtr mDNSContext;
        /// <summary>
        /// Set once by Dispose and never cleared. Browsers read it to refuse native calls on a
        /// closed context.
        /// </summary>
        private bool disposed;
        #endregion

        #region Properties
        public bool Disposed
        {
            get { return this.disposed; }
        }
        #endregion

        #region Constructors
        public mDNS()
        {
            mStatus status = mStatus.NoError;
            this.mDNSContext = NativeMethods.mDNSDLL_Init(out status);
            // The null pointer is checked before the status, so a null handle throws without a
            // status code.
            if (this.mDNSContext == IntPtr.Zero)
            {
                throw new mDNSException("Could not initialize mDNS. (Returned null pointer)");
            }
            if (status != mStatus.NoError)
            {
                throw new mDNSException(status, "Could not initialize mDNS.");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create a browser with the default settings.
        /// </summary>
        /// <returns>
        /// A browser to use for the rest of the operation.
        /// </returns>
        public mDNSBrowser Browse()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("mDNS");
            }

            return Browse(null, null);
        }

        /// <summary>
        /// Create a browser that searches for records of a specified type.
        /// </summary>
        /// <param name="type">
        /// Type of records to search for.
        /// </param>
        /// <returns>
        /// A browser to use for the rest of the operation.
        /// </returns>
        public mDNSBrowser Browse(string type)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("mDNS");
            }

            return Browse(type, null);
        }

        /// <summary>
        /// Create a browser that searches for records of a specified type in a
        /// specified domain.
        /// </summary>
        /// <param name="type">
        /// Type of records to search for.
        /// </param>
        /// <param name="domain">
        /// Domain of records to search for.
        /// </param>
        /// <returns>
        /// A browser to use for the rest of the operation.
        /// </returns>
        public mDNSBrowser Browse(string type, string domain)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("mDNS");
            }

            // The browser gets the owner as well as the raw context, so it can detect that the
            // context was closed.
            return new mDNSBrowser(this.mDNSContext, type, domain, this);
        }

        /// <summary>
        /// Resolves an IP-address from a specified mDNS name.
        /// </summary>
        /// <param name="name">
        /// mDNS name to resolve.
        /// </param>
        /// <returns>
        /// The resolved IP-address.
        /// </returns>
        public IPAddress Resolve(string name)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("mDNS");
            }

            // Default wait of two seconds.
            return Resolve(name, TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Resolves an IP-address from a specified mDNS name.
        /// </summary>
        /// <param name="name">
        /// mDNS name to resolve.
        /// </param>
        /// <param name="timeout">
        /// Maximum time to wait for the name to be resolved.
        /// </param>
        /// <returns>
        /// The resolved IP-address.
        /// </returns>
        public IPAddress Resolve(string name, TimeSpan timeout)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("mDNS");
            }

            // Null is returned when the wait times out or the address cannot be built.
            IPAddress retval = null;

            // Create a callback that signals when the method is done.
            AutoResetEvent resultReceived = new AutoResetEvent(false);
            ResolveCallback callback = (e, _) =>
            {
                try
                {
                    // A bad address (wrong length or null bytes) is swallowed so the wait is still
                    // released. retval then stays null.
                    retval = new IPAddress(e.ip);
                }
                catch
                {
                }

                resultReceived.Set();
            };

            mStatus status = mStatus.NoError;
            // IntPtr.Zero is passed as callbackContext because the lambda captures its state
            // itself.
            IntPtr resolveContext = NativeMethods.mDNSDLL_ResolveName(this.mDNSContext, name, callback, IntPtr.Zero, out status);
            if (resolveContext == IntPtr.Zero)
            {
                throw new mDNSException("Could not start name resolution. (Returned null pointer)");
            }
            if (status != mStatus.NoError)
            {
                throw new mDNSException(status, "Could not start name resolution.");
            }

            // Make the method sync.
            bool success = resultReceived.WaitOne(timeout);
            // On timeout the native lookup is stopped so it no longer calls back.
            if (!success)
            {
                NativeMethods.mDNSDLL_StopResolve(this.mDNSContext, resolveContext);
            }

            // Keep the callback alive until the lookup has answered or been stopped.
            GC.KeepAlive(callback);

            return retval;
        }

        /// <summary>
        /// Resolves an IP-address from a specified mDNS serial number.
        /// </summary>
        /// <param name="serial">
        /// mDNS serial number to resolve.
        /// </param>
        /// <returns>
        /// The resolved IP-address.
        /// </returns>
        public IPAddress ResolveSerial(string serial)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("mDNS");
            }

            // The serial goes between a fixed prefix and the local domain, with a trailing dot.
            // For example, serial 1234 gives a name with "-1234" after the prefix.
            return Resolve(string.Format("CALDEZO-{0}.caldezo.local.", serial));
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Releases all unmanaged objects.
        /// </summary>
        ~mDNS()
        {
            // Only the native context is released, so the finalizer and Dispose do the same work.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="mDNS"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by this <see cref="mDNS"/> and
        /// optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release
        /// only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Zeroing the handle makes repeated calls a no-op, so mDNSDLL_Close runs at most once.
            if (this.mDNSContext != IntPtr.Zero)
            {
                NativeMethods.mDNSDLL_Close(this.mDNSContext);
                this.mDNSContext = IntPtr.Zero;
            }
            this.disposed = true;
        }
        #endregion
    }
}
