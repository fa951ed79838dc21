// Stand-in for HDT's logger: writes each line to standard output.
using System;

namespace Hearthstone_Deck_Tracker.Utility.Logging
{
    public static class Log
    {
        public static void Info(string message) => Console.WriteLine("INFO  " + message);

        public static void Error(string message) => Console.WriteLine("ERROR " + message);
    }
}
