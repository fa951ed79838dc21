/*
 * Checks DeckstringsConfig.LoadOrCreate against a config file in a temp ApplicationData folder,
 * which MoveAppData sets per test and Dispose deletes. One test covers three reads in order: a
 * missing file, which gets written with defaults; a file with a blank url and a padded token; and
 * unparseable JSON, which falls back to the defaults.
 */
using System;
using System.IO;
using Xunit;

namespace VelraVio.Deckstrings.Tests
{
    public class DeckstringsConfigTests : IDisposable
    {
        private readonly string _appData = TestSupport.MoveAppData();

        public void Dispose() => Directory.Delete(_appData, true);

        [Fact]
        public void LoadOrCreate_CreatesDefaultsAndCleansWhatItReads()
        {
            var created = DeckstringsConfig.LoadOrCreate();
            Assert.True(File.Exists(DeckstringsConfig.ConfigPath));
            Assert.StartsWith(_appData, DeckstringsConfig.ConfigPath);
            Assert.Equal(DeckstringsConfig.DefaultIngestUrl, created.IngestUrl);
            Assert.Equal("", created.Token);

            // A whitespace-only ingest_url falls back to the default, and the token loses its
            // spaces and newline.
            File.WriteAllText(DeckstringsConfig.ConfigPath, "{\"ingest_url\": \"  \", \"token\": \" abc \\n\"}");
            var read = DeckstringsConfig.LoadOrCreate();
            Assert.Equal(DeckstringsConfig.DefaultIngestUrl, read.IngestUrl);
            Assert.Equal("abc", read.Token);

            File.WriteAllText(DeckstringsConfig.ConfigPath, "{ broken");
            var broken = DeckstringsConfig.LoadOrCreate();
            Assert.Equal(DeckstringsConfig.DefaultIngestUrl, broken.IngestUrl);
            Assert.Equal("", broken.Token);
        }
    }
}
