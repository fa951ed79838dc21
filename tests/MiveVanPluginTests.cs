using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Hearthstone_Deck_Tracker;
using Hearthstone_Deck_Tracker.API;
using Hearthstone_Deck_Tracker.Hearthstone;
using IngestServer;
using Xunit;

namespace VelraVio.Deckstrings.Tests
{
    /// <summary>The plug-in as the HDT stand-in drives it, pushing to the ingest server stand-in.</summary>
    public class MiveVanPluginTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in this order, so ApplicationData moves before WriteConfig or the
        /// plug-in reads the config path, and the log is captured before the plug-in is created.
        /// </summary>
        private readonly string _appData = TestSupport.MoveAppData();
        private readonly string _prefix = TestSupport.FreeLoopbackPrefix();
        private readonly IngestEndpoint _server;
        private readonly StringWriter _log = TestSupport.CaptureLog();
        private readonly MiveVanPlugin _plugin = new MiveVanPlugin();

        public MiveVanPluginTests()
        {
            _server = new IngestEndpoint(_prefix, "tok");
            WriteConfig("tok");
            // DeckList is static and shared by all tests, so each test resets the active deck to
            // Deck A with DbfId 1.
            DeckList.Instance.ActiveDeck = NewDeck("Deck A", 1);
        }

        public void Dispose()
        {
            // This runs even in tests that never loaded the plug-in or have already unloaded it.
            _plugin.OnUnload();
            _server.Dispose();
            Directory.Delete(_appData, true);
        }

        private void WriteConfig(string token)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DeckstringsConfig.ConfigPath));
            File.WriteAllText(DeckstringsConfig.ConfigPath,
                "{\"ingest_url\": \"" + _prefix + "api/hearthstone/deck\", \"token\": \"" + token + "\"}");
        }

        /// <summary>
        /// Each deck holds one Warrior card with two copies, and the different DbfIds give Deck A
        /// and Deck B different deckstrings.
        /// </summary>
        private static Deck NewDeck(string name, int dbfId) =>
            new Deck { Name = name, Class = "Warrior", Cards = new List<Card> { new Card { DbfId = dbfId, Count = 2 } } };

        /// <summary>
        /// The check needs both the deck name at the server and exactly this many "Deck pushed OK"
        /// lines in the whole log of the test, so a later push counts only once it is logged.
        /// WaitFor gives up after 10 seconds.
        /// </summary>
        private bool Pushed(string name, int successes) =>
            TestSupport.WaitFor(() => _server.Current?.Name == name
                && Regex.Matches(_log.ToString(), "Deck pushed OK").Count == successes);

        [Fact]
        public void Host_LoadsThePluginFromItsDll()
        {
            var plugin = Program.LoadPlugin(typeof(MiveVanPlugin).Assembly.Location);

            Assert.IsType<MiveVanPlugin>(plugin);
            Assert.Equal("VelraVio Deckstrings", plugin.Name);
        }

        [Fact]
        public void OnLoad_WithATokenPushesTheActiveDeck()
        {
            _plugin.OnLoad();

            Assert.True(Pushed("Deck A", 1));
        }

        [Fact]
        public void DeckEvents_PushANewDeckOnce()
        {
            _plugin.OnLoad();
            Assert.True(Pushed("Deck A", 1));

            var deckB = NewDeck("Deck B", 2);
            // Changing ActiveDeck alone raises ActiveDeckChanged, which pushes Deck B as the
            // second success.
            DeckList.Instance.ActiveDeck = deckB;
            Assert.True(Pushed("Deck B", 2));

            // Selecting the same deck again and starting a game must not push; both are logged as
            // unchanged.
            DeckManagerEvents.OnDeckSelected.Execute(deckB);
            GameEvents.OnGameStart.Execute();
            Assert.Contains("Deck unchanged (deck selected); skipping push.", _log.ToString());
            Assert.Contains("Deck unchanged (game start); skipping push.", _log.ToString());
        }

        [Fact]
        public void OnUpdate_PushesARename()
        {
            _plugin.OnLoad();
            Assert.True(Pushed("Deck A", 1));

            // A rename raises no event, so the plug-in only sees it when OnUpdate runs, as the
            // host calls it every 100 ms.
            DeckList.Instance.ActiveDeck.Name = "Deck A renamed";
            _plugin.OnUpdate();

            Assert.True(Pushed("Deck A renamed", 2));
        }

        [Fact]
        public void OnUnload_StopsPushesAndOnLoadPushesAgain()
        {
            _plugin.OnLoad();
            Assert.True(Pushed("Deck A", 1));

            // After OnUnload, a deck change, a selection and an update all pass without a push for
            // Deck B; OnLoad then pushes whatever deck is active.
            _plugin.OnUnload();
            var deckB = NewDeck("Deck B", 2);
            DeckList.Instance.ActiveDeck = deckB;
            DeckManagerEvents.OnDeckSelected.Execute(deckB);
            _plugin.OnUpdate();
            Assert.DoesNotContain("Pushing deck \"Deck B\"", _log.ToString());

            _plugin.OnLoad();
            Assert.True(Pushed("Deck B", 2));
        }

        [Fact]
        public void OnLoad_WithoutATokenPushesNothing()
        {
            // With an empty token, OnLoad logs the missing token and a later selection pushes
            // nothing.
            WriteConfig("");
            _plugin.OnLoad();
            DeckManagerEvents.OnDeckSelected.Execute(DeckList.Instance.ActiveDeck);

            Assert.Contains("No token configured", _log.ToString());
            Assert.DoesNotContain("Pushing deck", _log.ToString());
        }

        [Fact]
        public void OnButtonPress_CreatesAMissingConfig()
        {
            // Removes the config the constructor wrote, so OnButtonPress finds no file and has to
            // create it.
            File.Delete(DeckstringsConfig.ConfigPath);

            _plugin.OnButtonPress();

            Assert.True(File.Exists(DeckstringsConfig.ConfigPath));
        }
    }
}
