/*
 * Starts one server process per test run and shares its address. EnsureStarted holds a lock,
 * reserves a port, and launches the server DLL with dotnet. It reads the server's standard output
 * until the server reports it is listening, and only then publishes Url into the environment.
 * FindServerDll locates the DLL built in the same configuration as the tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LearningDiary.Tests
{
    /// <summary>
    /// Starts the server stand-in (stubs/ApiServer) once for the test run on a free loopback port
    /// and points the app at it through LEARNINGDIARY_API_URL, before NetHttp is first used.
    /// </summary>
    public static class ApiServerProcess
    {
        static readonly object gate = new object();
        static Process process;

        public static string Url { get; private set; }

        public static void EnsureStarted()
        {
            lock (gate)
            {
                // Once a process exists, later calls return here, so every test shares one server.
                if (process != null)
                    return;

                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                // Port 0 lets the OS pick a free port; the listener is stopped so the server can
                // bind that port itself.
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Url = "http://127.0.0.1:" + port + "/";

                var info = new ProcessStartInfo("dotnet", $"\"{FindServerDll()}\" --urls http://127.0.0.1:{port}")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };
                process = Process.Start(info);
                // Killing on exit keeps the server from outliving the test run; a kill that fails,
                // such as on a process that has already exited, is ignored.
                AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(); } catch { } };

                var started = new ManualResetEventSlim();
                process.OutputDataReceived += (s, e) =>
                {
                    if (e.Data != null && e.Data.Contains("Now listening on"))
                        started.Set();
                };
                process.BeginOutputReadLine();
                if (!started.Wait(TimeSpan.FromSeconds(60)))
                    throw new InvalidOperationException("The server stand-in did not start");

                Environment.SetEnvironmentVariable("LEARNINGDIARY_API_URL", Url);
            }
        }

        static string FindServerDll()
        {
            // The test assembly lives in tests/LearningDiary.Tests/bin/<Configuration>/net10.0.
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            // With a base directory of .../bin/Debug/net10.0 the parent is bin/Debug, which gives
            // Debug.
            string configuration = output.Parent.Name;
            var root = output;
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
                root = root.Parent;
            return Path.Combine(root.FullName, "stubs", "ApiServer", "bin", configuration, "net10.0", "ApiServer.dll");
        }
    }
}
