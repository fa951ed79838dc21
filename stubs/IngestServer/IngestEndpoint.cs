// Replacement for the ingest endpoint the plug-in pushes to (the maker's server, which cannot be had).
// Usage: mono IngestServer.exe http://127.0.0.1:5080/ TOKEN
// POST /api/hearthstone/deck needs "Authorization: Bearer TOKEN" (else 401) and a JSON body whose
// deckstring decodes as a deckstring (else 400); an accepted deck becomes the current one and is printed.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IngestServer
{
    public sealed class ReceivedDeck
    {
        public string Deckstring;
        public string Name;
        public string HeroClass;
        public string Format;
    }

    public sealed class IngestEndpoint : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _token;

        /// <summary>The last deck accepted, or null before the first.</summary>
        public volatile ReceivedDeck Current;

        public IngestEndpoint(string prefix, string token)
        {
            _token = token;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(() => Serve());
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: IngestServer.exe http://127.0.0.1:PORT/ TOKEN");
                return 1;
            }
            using (new IngestEndpoint(args[0], args[1]))
            {
                Console.WriteLine("Listening on " + args[0] + "api/hearthstone/deck");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }

                string reason;
                var status = Handle(context.Request, out reason);
                var bytes = Encoding.UTF8.GetBytes(reason);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private int Handle(HttpListenerRequest request, out string reason)
        {
            reason = "";
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/api/hearthstone/deck")
                return 404;
            if (request.Headers["Authorization"] != "Bearer " + _token)
                return 401;

            JObject body;
            byte[] bytes;
            try
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = JObject.Parse(reader.ReadToEnd());
                bytes = Convert.FromBase64String((string)body["deckstring"] ?? "");
            }
            catch (Exception)
            {
                reason = "body must be JSON with a base64 deckstring";
                return 400;
            }
            if (bytes.Length < 2 || bytes[0] != 0 || bytes[1] != 1)
            {
                reason = "deckstring must start with reserved byte 0 and version 1";
                return 400;
            }

            var deck = new ReceivedDeck
            {
                Deckstring = (string)body["deckstring"],
                Name = (string)body["name"],
                HeroClass = (string)body["hero_class"],
                Format = (string)body["format"],
            };
            Current = deck;
            Console.WriteLine($"Deck received: {deck.Name} | {deck.HeroClass} | {deck.Format} | {deck.Deckstring}");
            return 200;
        }

        public void Dispose() => _listener.Close();
    }
}
