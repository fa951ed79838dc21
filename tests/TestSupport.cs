using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The tests share process-wide state: ApplicationData, Console output and HDT's static lists.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelraVio.Deckstrings.Tests
{
    internal static class TestSupport
    {
        /// <summary>Moves ApplicationData (XDG_CONFIG_HOME on Mono) to a new temp folder.</summary>
        public static string MoveAppData()
        {
            var dir = Path.Combine(Path.GetTempPath(), "velravio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            return dir;
        }

        /// <summary>Captures what the HDT stand-in's Log writes to standard output from now on.</summary>
        public static StringWriter CaptureLog()
        {
            var log = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(log));
            return log;
        }

        public static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10)) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public static string FreeLoopbackPrefix()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }
    }
}
