/*
 * Wraps an external process: set StartInfo, call Start, wait for exit with or without a
 * millisecond timeout, then read ExitCode.
 */
using System;
using System.Diagnostics;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    public interface IProcessHelper : IDisposable
    {
        // properties
        System.Diagnostics.ProcessStartInfo StartInfo { get; set; }

        // methods
        bool Start();
        void WaitForExit();
        bool WaitForExit(int milliseconds);

        int ExitCode
        {
            get;
        }
    }
}
