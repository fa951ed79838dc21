using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace VelraVio.Deckstrings
{
    /// <summary>
    /// HTTP client for the VelraVio ingest endpoint. One <see cref="HttpClient"/>
    /// is shared for the plugin's lifetime (per the .NET guidance to avoid
    /// per-request socket exhaustion). Every push is fire-and-forget against a
    /// bounded timeout so a dead endpoint never stalls the HDT plugin thread.
    /// </summary>
    internal sealed class DeckstringsClient : IDisposable
    {
        private const string Tag = "[MiveVan]";

        // Short timeout. The ingest endpoint is lightweight; if we time out it's
        // almost certainly a network problem. We don't retry because a later
        // deck change or game start triggers a new push.
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        public void PushAsync(string ingestUrl, string token, DeckPayload payload, Action onSuccess)
        {
            // Missing URL, token or payload drops the push silently, and onSuccess is not called.
            if (string.IsNullOrWhiteSpace(ingestUrl) || string.IsNullOrWhiteSpace(token) || payload == null)
                return;

            // Signature intentionally stays synchronous so the call site can
            // remain unchanged; the async body does the actual work.
            _ = SendAsync(ingestUrl, token, payload, onSuccess);
        }

        private static async Task SendAsync(string ingestUrl, string token, DeckPayload payload, Action onSuccess)
        {
            try
            {
                var body = JsonConvert.SerializeObject(new
                {
                    deckstring = payload.Deckstring,
                    name = payload.Name ?? string.Empty,
                    hero_class = payload.HeroClass ?? string.Empty,
                    format = payload.Format ?? string.Empty,
                });

                using (var request = new HttpRequestMessage(HttpMethod.Post, ingestUrl))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");

                    using (var response = await Http.SendAsync(request).ConfigureAwait(false))
                    {
                        var statusCode = (int)response.StatusCode;

                        // Only 200 counts as success; other 2xx codes are logged as unexpected and
                        // the deck is retried on the next event.
                        if (statusCode == 200)
                        {
                            // Invoked on a thread-pool thread because of ConfigureAwait(false).
                            onSuccess?.Invoke();
                            Log.Info("[MiveVan] Deck pushed OK (200).");
                            return;
                        }

                        var responseBody = await SafeReadBody(response).ConfigureAwait(false);
                        switch (statusCode)
                        {
                            case 400:
                                Log.Error($"[MiveVan] 400 Bad Request — server rejected the payload. {responseBody}");
                                break;
                            case 401:
                                Log.Error($"[MiveVan] 401 Unauthorized — check your ingest token in the config file. {responseBody}");
                                break;
                            default:
                                Log.Error($"{Tag} Unexpected HTTP {statusCode}. {responseBody}");
                                break;
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                Log.Error($"{Tag} Push timed out after {Http.Timeout.TotalSeconds:0}s.");
            }
            catch (Exception ex)
            {
                Log.Error("[MiveVan] Push failed: " + ex.Message);
            }
        }

        private static async Task<string> SafeReadBody(HttpResponseMessage response)
        {
            try
            {
                if (response.Content == null) return string.Empty;
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (string.IsNullOrEmpty(content)) return string.Empty;
                // Caps the logged body at 500 characters plus "..." so a large error page does not
                // flood the log.
                return content.Length > 500 ? content.Substring(0, 500) + "..." : content;
            }
            catch
            {
                return string.Empty;
            }
        }

        public void Dispose()
        {
            // The shared static HttpClient outlives this instance on purpose, so
            // Dispose is a no-op rather than an Http.Dispose() that would throw for
            // every later call. Kept so the plugin teardown path still disposes us.
        }
    }
}
