/*
 * Checks that Browse and Resolve throw ObjectDisposedException after Dispose.
 */
using System;
using Xunit;

namespace CALDEZO.mDNS.Tests
{
    public class mDNSTests
    {
        [Fact]
        public void DisposedRefusesBrowseAndResolve()
        {
            // Disposing without a using block keeps the instance usable for the calls below.
            mDNS mdns = new mDNS();
            mdns.Dispose();

            Assert.Throws<ObjectDisposedException>(() => mdns.Browse());
            Assert.Throws<ObjectDisposedException>(() => mdns.Resolve("CALDEZO-1.caldezo.local"));
        }
    }
}
