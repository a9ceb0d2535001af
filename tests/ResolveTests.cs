/*
 * Resolve tests: with a running Device its serial resolves to its address, an unannounced name
 * gives null after the given wait, and a name with an empty label throws mDNSException.
 */
using System;
using Xunit;

namespace CALDEZO.mDNS.Tests
{
    public class ResolveTests
    {
        [Fact]
        public void ResolveSerialFindsTheDevice()
        {
            using (mDNS mdns = new mDNS())
            using (new Device("CALDEZO-4711.caldezo.local", "127.0.0.21"))
            {
                // The serial 4711 matches the device announced with 4711 in its host name, so the
                // result is 127.0.0.21.
                Assert.Equal("127.0.0.21", mdns.ResolveSerial("4711")?.ToString());
            }
        }

        [Fact]
        public void UnannouncedNameGivesNull()
        {
            using (mDNS mdns = new mDNS())
            {
                Assert.Null(mdns.Resolve("CALDEZO-nobody.caldezo.local", TimeSpan.FromMilliseconds(500)));
            }
        }

        [Fact]
        public void MalformedNameIsRefused()
        {
            using (mDNS mdns = new mDNS())
            {
                Assert.Throws<mDNSException>(() => mdns.Resolve("CALDEZO..caldezo.local"));
            }
        }
    }
}
