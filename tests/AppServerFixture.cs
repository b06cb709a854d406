using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmPlPerBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server under mono on a free loopback port and keeps what it
    /// prints.
    /// </summary>
    public sealed class AppServerFixture : IDisposable
    {
        public const string Service = "KNmPlPer";
        public readonly string Server;
        private readonly List<string> output = new List<string>();
        private Process process;
        private bool listening;

        public AppServerFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Server = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Start();
        }

        private void Start()
        {
            string baseDirectory = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string configuration = Path.GetFileName(Path.GetDirectoryName(baseDirectory));
            string exe = Path.GetFullPath(Path.Combine(baseDirectory, "..", "..", "..", "..", "stubs", "AppServer", "bin", configuration, "net48", "AppServer.exe"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" net.tcp://" + Server + "/" + Service);
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            listening = false;
            process = Process.Start(info);
            process.OutputDataReceived += (sender, e) =>
            {
                lock (output)
                {
                    if (e.Data != null && e.Data.StartsWith("listening"))
                        listening = true;
                    else if (e.Data != null)
                        output.Add(e.Data);
                    Monitor.PulseAll(output);
                }
            };
            process.BeginOutputReadLine();
            lock (output)
            {
                while (!listening && !process.HasExited)
                    Monitor.Wait(output, 1000);
                if (!listening)
                    throw new InvalidOperationException("the stand-in server did not start");
            }
        }

        private void Stop()
        {
            Process.GetProcessById(process.Id).Kill();
            process.WaitForExit();
        }

        /// <summary>
        /// Stops the server and starts a new one on the same port: every open session is lost.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// Waits for a line that the server prints for a call; the bound only keeps a missing line
        /// from hanging the run.
        /// </summary>
        public bool Printed(string line)
        {
            lock (output)
            {
                for (int waits = 0; !output.Contains(line) && waits < 60; waits++)
                    Monitor.Wait(output, 1000);
                return output.Contains(line);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
