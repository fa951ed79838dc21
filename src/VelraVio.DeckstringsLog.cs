using System;

namespace VelraVio.Deckstrings
{
    /// <summary>
    /// Bridges to HDT's own logger; every method is wrapped in try/catch so
    /// logging can never crash the hosting app.
    /// </summary>
    internal static class Log
    {
        public static void Info(string message)
        {
            try { Hearthstone_Deck_Tracker.Utility.Logging.Log.Info(message); }
            catch (Exception) { }
        }

        public static void Error(string message)
        {
            try { Hearthstone_Deck_Tracker.Utility.Logging.Log.Error(message); }
            catch (Exception) { }
        }
    }
}
