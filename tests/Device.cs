/*
 * Starts the device executable from the test output folder with the given arguments, treats its
 * first output line as the sign that it is ready, and stops it by closing its standard input and
 * waiting for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CALDEZO.mDNS.Tests
{
    /// <summary>
    /// Runs the device stand-in (stubs/device) until disposed.
    /// </summary>
    internal sealed class Device : IDisposable
    {
        private readonly Process process;

        public Device(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "device"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            this.process = Process.Start(info);
            // Fails the test if no line arrives within BrowseTests.Timeout.
            Assert.True(this.process.StandardOutput.ReadLineAsync().Wait(BrowseTests.Timeout), "device not established");
        }

        public void Dispose()
        {
            this.process.StandardInput.Close();
            this.process.WaitForExit();
        }
    }
}
