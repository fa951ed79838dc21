using System;
using System.IO;
using Newtonsoft.Json;

namespace VelraVio.Deckstrings
{
    /// <summary>
    /// HDT-isolated config: the plugin writes its JSON config under
    /// %AppData%\HearthstoneDeckTracker\velravio-deckstrings.json, so players can
    /// paste the ingest token + swap hosts without rebuilding the plugin DLL.
    /// </summary>
    internal sealed class DeckstringsConfig
    {
        private const string Tag = "[MiveVan]";
        private const string FileName = "velravio-deckstrings.json";

        /// <summary>
        /// Built-in fallback ingest URL, used when the config file has none.
        /// </summary>
        public const string DefaultIngestUrl = "https://api.ingest.example/api/hearthstone/deck";

        /// <summary>
        /// Resolved on every access from the current user's roaming AppData.
        /// </summary>
        public static string ConfigPath => Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HearthstoneDeckTracker"),
            FileName);

        public static DeckstringsConfig LoadOrCreate()
        {
            try
            {
                var path = ConfigPath;
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                if (!File.Exists(path))
                {
                    var fresh = new DeckstringsConfig();
                    // A write failure is only logged; the in-memory defaults are still returned.
                    Save(fresh);
                    Log.Info($"[MiveVan] Created default config at \"{path}\". Paste your token into it.");
                    return fresh;
                }

                var raw = File.ReadAllText(path);
                // A file of "null" deserialises to null and is replaced by defaults; unreadable
                // JSON throws and also ends in defaults.
                var cfg = JsonConvert.DeserializeObject<DeckstringsConfig>(raw) ?? new DeckstringsConfig();
                // Blank or missing URL falls back to the default, so IngestUrl is never blank
                // after loading.
                if (string.IsNullOrWhiteSpace(cfg.IngestUrl))
                    cfg.IngestUrl = DefaultIngestUrl;
                // Trimmed so a pasted token with stray spaces or a newline still authenticates.
                if (cfg.Token != null)
                    cfg.Token = cfg.Token.Trim();
                return cfg;
            }
            catch (Exception ex)
            {
                Log.Error("[MiveVan] Failed to load config: " + ex.Message + ". Using defaults.");
                // Defaults have an empty token, so the plugin pushes nothing until the file is
                // fixed.
                return new DeckstringsConfig();
            }
        }

        private static void Save(DeckstringsConfig cfg)
        {
            try
            {
                var json = JsonConvert.SerializeObject(cfg, Formatting.Indented);
                File.WriteAllText(ConfigPath, json);
            }
            catch (Exception ex)
            {
                Log.Error("[MiveVan] Failed to write config: " + ex.Message);
            }
        }

        /// <summary>
        /// Open the OS file browser with the config file revealed, so players can
        /// paste the token without hunting through %AppData%. Windows-only, which
        /// is fine: HDT itself is Windows-only.
        /// </summary>
        public static void RevealInExplorer()
        {
            try
            {
                var path = ConfigPath;
                if (File.Exists(path))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "explorer.exe",
                        Arguments = "/select,\"" + path + "\"",
                        UseShellExecute = true,
                    });
                }
                else
                {
                    // Config doesn't exist yet — open the folder it will be created in.
                    var dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir))
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "explorer.exe",
                            Arguments = "\"" + dir + "\"",
                            UseShellExecute = true,
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("[MiveVan] Could not open config in Explorer: " + ex.Message + ". Edit it manually at \"" + ConfigPath + "\".");
            }
        }

        [JsonProperty("ingest_url")]
        public string IngestUrl { get; set; } = DefaultIngestUrl;

        [JsonProperty("token")]
        public string Token { get; set; } = string.Empty;
    }
}
