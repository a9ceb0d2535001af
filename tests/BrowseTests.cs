/*
 * xUnit tests for mDNSBrowser: each starts a Device process that announces a service, and
 * completes a TaskCompletionSource from an event handler, so the test can await the event within
 * Timeout and assert on it after disposal.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace CALDEZO.mDNS.Tests
{
    public class BrowseTests
    {
        /// <summary>
        /// Device also uses this value as its wait for the ready line.
        /// </summary>
        internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task FoundWithAllFieldsThenLost()
        {
            // RunContinuationsAsynchronously stops the awaiting test from running inline on the
            // thread that calls TrySetResult inside the event.
            TaskCompletionSource<mDNSBrowser.FoundEventData> found = new TaskCompletionSource<mDNSBrowser.FoundEventData>(TaskCreationOptions.RunContinuationsAsynchronously);
            TaskCompletionSource<string> lost = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            mDNSBrowser.FoundEventData d;
            string lostKey;
            using (mDNS mdns = new mDNS())
            using (mDNSBrowser browser = mdns.Browse("_found._tcp"))
            {
                // TrySetResult keeps the first event and ignores any later one instead of
                // throwing.
                browser.OnFound += (sender, e) => found.TrySetResult(e);
                browser.OnLost += (sender, e) => lost.TrySetResult(e.Key);
                browser.Start();
                // Leaving this block disposes the device and stops its process, and the lost wait
                // below depends on that.
                using (new Device("found.local", "127.0.0.11", "Found-1", "_found._tcp", "8081", "serial=1", "model=A"))
                {
                    d = await found.Task.WaitAsync(Timeout);
                }
                lostKey = await lost.Task.WaitAsync(Timeout);
            }

            // The key joins name, type and domain with dots, so Found-1, _found._tcp and local
            // give Found-1._found._tcp.local.
            Assert.Equal("Found-1._found._tcp.local", d.Key);
            Assert.Equal("Found-1", d.Name);
            Assert.Equal("_found._tcp", d.Type);
            Assert.Equal("local", d.Domain);
            Assert.Equal("127.0.0.11", d.IPAddress.ToString());
            Assert.Equal(8081, d.Port);
            Assert.Equal(new[] { "serial=1", "model=A" }, d.TXTRecords);
            Assert.Equal(d.Key, lostKey);
        }

        [Fact]
        public async Task BrowseWithoutTypeFindsEveryType()
        {
            TaskCompletionSource<mDNSBrowser.FoundEventData> found = new TaskCompletionSource<mDNSBrowser.FoundEventData>(TaskCreationOptions.RunContinuationsAsynchronously);
            mDNSBrowser.FoundEventData d;
            using (mDNS mdns = new mDNS())
            using (mDNSBrowser browser = mdns.Browse())
            using (new Device("any.local", "127.0.0.12", "Any-1", "_any._tcp", "8082"))
            {
                browser.OnFound += (sender, e) =>
                {
                    // Browsing every type can report other services, so only the one named Any-1
                    // completes the task.
                    if (e.Name == "Any-1")
                    {
                        found.TrySetResult(e);
                    }
                };
                browser.Start();
                d = await found.Task.WaitAsync(Timeout);
            }

            Assert.Equal("_any._tcp", d.Type);
            // The device got no TXT arguments, and this passes only if the list is empty and not
            // null.
            Assert.Empty(d.TXTRecords);
        }

        [Fact]
        public void MalformedTypeIsRefused()
        {
            using (mDNS mdns = new mDNS())
            using (mDNSBrowser browser = mdns.Browse("bogus"))
            {
                // Browse accepts the malformed type, and the error only surfaces when Start runs.
                mDNSException e = Assert.Throws<mDNSException>(() => browser.Start());
                Assert.Equal(mStatus.BadParamErr, e.mStatus);
            }
        }
    }
}
