/*
 * Keeps the server's copy of the player's active deck current. On load it reads the config,
 * creates the HTTP client and subscribes to game start, deck selection and active-deck changes;
 * OnUpdate also polls the active deck's key as a backup. Every trigger leads to
 * PushActiveDeckSafely, which builds a payload, skips it if it equals the last successful push,
 * and hands it to the client without waiting. A background loop retries the first push once a
 * second, up to 15 times, until a deck is available. The volatile _unloaded flag stops all these
 * paths after OnUnload.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Hearthstone_Deck_Tracker;
using Hearthstone_Deck_Tracker.API;
using Hearthstone_Deck_Tracker.Hearthstone;
using Hearthstone_Deck_Tracker.Plugins;

namespace VelraVio.Deckstrings
{
    // What the player sees in HDT's plugin list comes from the `Name`,
    // `Description`, `Version`, … properties below.
    public class MiveVanPlugin : IPlugin
    {
        private const string Tag = "[MiveVan]";

        private DeckstringsConfig _config;
        private DeckstringsClient _client;
        /// <summary>
        /// Deckstring plus name of the last push answered with 200; null after load, so the first
        /// deck that builds is always sent.
        /// </summary>
        private string _lastPushedKey;
        /// <summary>
        /// Active-deck key last seen at load or by OnUpdate; a differing key means a switch the
        /// events may have missed.
        /// </summary>
        private string _lastSeenActiveKey;
        private Action<Deck> _onDeckSelectedHandler;
        private Action<Deck> _onActiveDeckChangedHandler;
        /// <summary>
        /// Volatile because the retry task, HTTP callbacks and HDT's update loop read it while
        /// OnUnload may set it.
        /// </summary>
        private volatile bool _unloaded;

        public string Name => "VelraVio Deckstrings";

        public string Description =>
            "Pushes your current active deck to VelraVio so chat commands (e.g. !deck) always reflect what you're playing. Configure via the JSON file at %AppData%\\HearthstoneDeckTracker\\velravio-deckstrings.json (click the button to open it).";

        public string ButtonText => "Open config";

        public string Author => "VelraVio";

        public Version Version => new Version(1, 1, 0);

        public MenuItem MenuItem => null;

        public void OnLoad()
        {
            try
            {
                _config = DeckstringsConfig.LoadOrCreate();
                _client = new DeckstringsClient();
                _lastPushedKey = null;
                _unloaded = false;

                // Loading still continues and subscribes without a token; every push then returns
                // early, and because the config is read only here, a token added later takes
                // effect only after a reload.
                if (string.IsNullOrWhiteSpace(_config.Token))
                {
                    Log.Info("[MiveVan] No token configured. Paste your ingest token into \"" + DeckstringsConfig.ConfigPath + "\" (from the VelraVio dashboard -> Hearthstone -> Live Deckstrings card), then restart HDT or re-enable the plugin.");
                }

                GameEvents.OnGameStart.Add(OnGameStart);

                _onDeckSelectedHandler = OnDeckSelected;
                DeckManagerEvents.OnDeckSelected.Add(_onDeckSelectedHandler);

                _onActiveDeckChangedHandler = OnActiveDeckChanged;
                var deckList = DeckList.Instance;
                if (deckList != null)
                {
                    deckList.ActiveDeckChanged += _onActiveDeckChangedHandler;
                    // Records the current deck so the first OnUpdate tick does not see it as a
                    // change; its push is left to StartInitialPushRetry.
                    _lastSeenActiveKey = ActiveDeckKey(deckList.ActiveDeck);
                    Log.Info("[MiveVan] Subscribed to DeckList.ActiveDeckChanged (+ OnUpdate poll backup).");
                }
                else
                {
                    _lastSeenActiveKey = null;
                    Log.Info("[MiveVan] DeckList.Instance was null at load; OnUpdate poll will handle deck switches.");
                }

                Log.Info($"{Tag} Loaded v{Version} (event+poll). Ingest URL: {_config.IngestUrl}");
                // Started last so the retry task finds _config and _client already assigned.
                StartInitialPushRetry();
            }
            catch (Exception ex)
            {
                Log.Error($"{Tag} OnLoad failed: {ex}");
            }
        }

        public void OnUnload()
        {
            try
            {
                if (_onActiveDeckChangedHandler != null)
                {
                    var deckList = DeckList.Instance;
                    if (deckList != null)
                        deckList.ActiveDeckChanged -= _onActiveDeckChangedHandler;
                    _onActiveDeckChangedHandler = null;
                }
                _onDeckSelectedHandler = null;
                // Set after detaching, so any poll, handler or retry still running returns early;
                // nulling _client also makes PushActiveDeckSafely return at once.
                _unloaded = true;
                _client?.Dispose();
                _client = null;
                Log.Info("[MiveVan] Unloaded.");
            }
            catch (Exception ex)
            {
                Log.Error($"{Tag} OnUnload failed: {ex}");
            }
        }

        public void OnButtonPress()
        {
            try
            {
                // Creates the file first if needed, so Explorer selects the file rather than only
                // opening its folder.
                DeckstringsConfig.LoadOrCreate();
                DeckstringsConfig.RevealInExplorer();
            }
            catch (Exception ex)
            {
                Log.Error($"{Tag} OnButtonPress failed: {ex}");
            }
        }

        public void OnUpdate()
        {
            if (_unloaded) return;

            try
            {
                var active = DeckList.Instance?.ActiveDeck;
                var key = ActiveDeckKey(active);
                if (string.Equals(key, _lastSeenActiveKey, StringComparison.Ordinal))
                    return;

                // The key is stored before pushing, so a deck that cannot be built is not retried
                // on every tick; a switch to no deck is recorded but not pushed.
                _lastSeenActiveKey = key;
                if (active != null)
                    PushActiveDeckSafely("active deck changed (poll)");
            }
            catch
            {
            }
        }

        private static string ActiveDeckKey(Deck deck)
        {
            // Empty string for no deck stays distinct from the null seen-key set when DeckList was
            // null at load, so the first poll still records it.
            if (deck == null) return "";

            try
            {
                // DeckId in "N" format plus the name, so renaming the same deck also counts as a
                // change.
                return deck.DeckId.ToString("N") + ":" + deck.Name;
            }
            catch
            {
                return deck.Name ?? "";
            }
        }

        /// <summary>
        /// Like the two handlers below, ignores any event argument and pushes DeckList's current
        /// active deck.
        /// </summary>
        private void OnGameStart()
        {
            if (_unloaded) return;
            PushActiveDeckSafely("game start");
        }

        private void OnDeckSelected(Deck deck)
        {
            if (_unloaded) return;
            PushActiveDeckSafely("deck selected");
        }

        private void OnActiveDeckChanged(Deck deck)
        {
            if (_unloaded) return;
            PushActiveDeckSafely("active deck changed");
        }

        /// <summary>
        /// Returns false only when the push should be retried later (no active
        /// deck yet, or no deckstring could be built).
        /// </summary>
        private bool PushActiveDeckSafely(string reason)
        {
            try
            {
                // True means "do not retry": a missing client or token will not change while the
                // retry loop runs.
                if (_client == null) return true;
                if (string.IsNullOrWhiteSpace(_config?.Token)) return true;

                var active = DeckList.Instance?.ActiveDeck;
                if (active == null)
                {
                    Log.Info("[MiveVan] No active deck (" + reason + "); nothing to push.");
                    // False makes StartInitialPushRetry try again a second later.
                    return false;
                }

                var payload = DeckSerialization.BuildPayload(active);
                if (payload == null || string.IsNullOrEmpty(payload.Deckstring))
                {
                    Log.Info("[MiveVan] Could not build a deckstring for \"" + active.Name + "\" (" + reason + "); skipping.");
                    return false;
                }

                // Compared with the last pushed string, not the last attempt, so several events in
                // a row for one deck send only once after it has succeeded. The name is part of it
                // because the deckstring does not hold it, so a rename is still pushed.
                var pushedKey = payload.Deckstring + "\n" + payload.Name;
                if (string.Equals(pushedKey, _lastPushedKey, StringComparison.Ordinal))
                {
                    Log.Info("[MiveVan] Deck unchanged (" + reason + "); skipping push.");
                    return true;
                }

                Log.Info("[MiveVan] Pushing deck \"" + payload.Name + "\" (" + payload.HeroClass + "/" + payload.Format + ") — " + reason + ".");
                // Returns at once; the success callback runs later on another thread and writes
                // _lastPushedKey without a lock.
                _client.PushAsync(_config.IngestUrl, _config.Token, payload, () =>
                {
                    _lastPushedKey = pushedKey;
                });
                // True even though the request may still fail; a failed send leaves _lastPushedKey
                // unchanged, so the next event or poll change sends it again.
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"{Tag} PushActiveDeckSafely failed ({reason}): {ex}");
                // An exception is treated as final, so the retry loop stops instead of repeating
                // it.
                return true;
            }
        }

        private void StartInitialPushRetry()
        {
            // Runs on the thread pool so OnLoad returns at once; with a 1 s delay between attempts
            // the window is about 15 s, e.g. a deck available on the third attempt breaks the loop
            // after about 2 s.
            Task.Run(async () =>
            {
                for (var attempt = 0; attempt < 15; attempt++)
                {
                    if (_unloaded) return;

                    try
                    {
                        if (PushActiveDeckSafely("plugin load"))
                            break;
                    }
                    catch
                    {
                    }

                    // Reached only after a push returned false or threw.
                    await Task.Delay(1000);
                }
            });
        }
    }
}
