/*
 * Wires the browser's found and lost events to console output, blocks on standard input while
 * browsing runs, and returns exit code 0, or 1 with the message and status of an mDNSException.
 */
using System;
using System.Net;

namespace CALDEZO.mDNS.Example
{
    /// <summary>
    /// Browses TYPE (every type when none is given) until Enter is pressed or the
    /// input ends, then resolves SERIAL when given.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                using (mDNS mdns = new mDNS())
                using (mDNSBrowser browser = args.Length > 0 ? mdns.Browse(args[0]) : mdns.Browse())
                {
                    browser.OnFound += (sender, e) => Console.WriteLine("found {0}: name {1}, type {2}, domain {3}, address {4}, port {5}, TXT [{6}]",
                        e.Key, e.Name, e.Type, e.Domain, e.IPAddress, e.Port, string.Join(", ", e.TXTRecords));
                    browser.OnLost += (sender, e) => Console.WriteLine("lost {0}", e.Key);
                    // The handlers are attached before Start, so they are in place when browsing
                    // begins.
                    browser.Start();
                    // ReadLine returns on a line or at end of input, and found and lost lines keep
                    // printing while it waits.
                    Console.ReadLine();

                    if (args.Length > 1)
                    {
                        IPAddress address = mdns.ResolveSerial(args[1]);
                        Console.WriteLine("serial {0}: {1}", args[1], address != null ? address.ToString() : "no answer");
                    }
                }
                return 0;
            }
            catch (mDNSException e)
            {
                // Only mDNSException is caught here, and any other exception leaves Main
                // unhandled.
                Console.WriteLine("refused: {0} (mStatus {1})", e.Message, e.mStatus);
                return 1;
            }
        }
    }
}
