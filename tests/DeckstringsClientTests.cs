/*
 * Runs DeckstringsClient.PushAsync against a live IngestEndpoint on a free loopback port and
 * checks what reaches the server and what the client logs. Each test gets a new server with the
 * token good-token, and Dispose closes it. The tests poll the server's Current or the captured log
 * with WaitFor rather than asserting right after the call. The success callback is not run on a
 * 401 or a 400.
 */
using System;
using IngestServer;
using Xunit;

namespace VelraVio.Deckstrings.Tests
{
    public class DeckstringsClientTests : IDisposable
    {
        private readonly string _prefix = TestSupport.FreeLoopbackPrefix();
        private readonly IngestEndpoint _server;
        private readonly string _url;
        private readonly DeckstringsClient _client = new DeckstringsClient();

        public DeckstringsClientTests()
        {
            _server = new IngestEndpoint(_prefix, "good-token");
            _url = _prefix + "api/hearthstone/deck";
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public void PushAsync_SendsTheDeckWithTheBearerToken()
        {
            // The log is captured before the pushes, so the client's lines for both requests land
            // in it.
            var log = TestSupport.CaptureLog();
            var payload = new DeckPayload { Deckstring = "AAECAf0EAawCAQEBBQM=", Name = "Tempo Mage", HeroClass = "Mage", Format = "Standard" };
            var pushed = false;

            _client.PushAsync(_url, "good-token", payload, () => pushed = true);

            Assert.True(TestSupport.WaitFor(() => pushed));
            var held = _server.Current;
            Assert.Equal("AAECAf0EAawCAQEBBQM=", held.Deckstring);
            Assert.Equal("Tempo Mage", held.Name);
            Assert.Equal("Mage", held.HeroClass);
            Assert.Equal("Standard", held.Format);

            var rejected = false;
            // The server answers 401 before it reads the body. Current therefore stays the deck
            // held from the first push, and the callback is not run.
            _client.PushAsync(_url, "wrong-token", new DeckPayload { Deckstring = "AAEBAQcAAAA=", Name = "Other" }, () => rejected = true);

            Assert.True(TestSupport.WaitFor(() => log.ToString().Contains("401 Unauthorized")));
            Assert.False(rejected);
            Assert.Same(held, _server.Current);
        }

        [Fact]
        public void PushAsync_LogsADeckstringTheServerRejects()
        {
            var log = TestSupport.CaptureLog();
            var pushed = false;

            // The server accepts this deckstring as base64 but refuses its first bytes, so the
            // client logs a 400 that carries the server's reason text.
            _client.PushAsync(_url, "good-token", new DeckPayload { Deckstring = "bm90IGEgZGVjaw==", Name = "Broken" }, () => pushed = true);

            Assert.True(TestSupport.WaitFor(() => log.ToString().Contains("400 Bad Request")));
            Assert.Contains("reserved byte 0 and version 1", log.ToString());
            Assert.False(pushed);
            // Each test gets a new server, so Current is still null here: a refused deck never
            // becomes current.
            Assert.Null(_server.Current);
        }
    }
}
