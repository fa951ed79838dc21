using System;
using System.IO;
using Xunit;

// The tests share process-wide state: ApplicationData, Console output and HDT's static lists.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelraVio.Deckstrings.Tests
{
    internal static class TestAppData
    {
        /// <summary>Moves ApplicationData (XDG_CONFIG_HOME on Mono) to a new temp folder.</summary>
        public static string Move()
        {
            var dir = Path.Combine(Path.GetTempPath(), "velravio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            return dir;
        }
    }
}
