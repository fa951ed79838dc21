// Stand-in for the HDT host program: does HDT's part for one plug-in and no more. It loads the plug-in
// DLL, lists it, calls OnLoad, calls OnUpdate every 100 ms while the plug-in is enabled, and turns
// commands read from standard input into the events HDT raises.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Hearthstone_Deck_Tracker.API;
using Hearthstone_Deck_Tracker.Hearthstone;
using Hearthstone_Deck_Tracker.Plugins;

namespace Hearthstone_Deck_Tracker
{
    public static class Program
    {
        private const string Usage =
            "commands: deck CLASS standard|wild DBFID[xCOUNT],DBFID[xCOUNT],... NAME... | rename NAME... | game | button | disable | enable | quit";

        /// <summary>The state of HDT's plug-in checkbox: OnUpdate runs only while it is on.</summary>
        private static bool _enabled;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: HearthstoneDeckTracker.exe PATH/TO/PLUGIN.dll");
                return 1;
            }

            var plugin = LoadPlugin(args[0]);
            Console.WriteLine($"Plug-in: {plugin.Name} v{plugin.Version} by {plugin.Author} [{plugin.ButtonText}]");
            Console.WriteLine("  " + plugin.Description);
            plugin.OnLoad();
            _enabled = true;

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string read;
                while ((read = Console.ReadLine()) != null)
                    lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            while (!lines.IsCompleted)
            {
                if (lines.TryTake(out var line, 100))
                {
                    var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (words.FirstOrDefault() == "quit")
                        break;
                    if (!Run(plugin, words))
                        Console.WriteLine(Usage);
                }
                if (_enabled)
                    plugin.OnUpdate();
            }

            if (_enabled)
                plugin.OnUnload();
            return 0;
        }

        /// <summary>Loads the DLL and creates its IPlugin type, as HDT does with its plug-ins.</summary>
        public static IPlugin LoadPlugin(string path)
        {
            // Only the first non-abstract IPlugin type is created; HDT creates a plug-in for every
            // such type in the DLL.
            var type = Assembly.LoadFrom(path).GetTypes()
                .First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            return (IPlugin)Activator.CreateInstance(type);
        }

        private static bool Run(IPlugin plugin, string[] words)
        {
            switch (words.FirstOrDefault())
            {
                case "deck" when words.Length >= 5 && (words[2] == "standard" || words[2] == "wild"):
                    var cards = new List<Card>();
                    foreach (var entry in words[3].Split(','))
                    {
                        var parts = entry.Split('x');
                        if (parts.Length > 2 || !int.TryParse(parts[0], out var dbfId))
                            return false;
                        var count = 1;
                        if (parts.Length == 2 && !int.TryParse(parts[1], out count))
                            return false;
                        cards.Add(new Card { DbfId = dbfId, Count = count });
                    }
                    var deck = new Deck
                    {
                        Class = words[1],
                        IsWildDeck = words[2] == "wild",
                        Cards = cards,
                        Name = string.Join(" ", words.Skip(4)),
                    };
                    DeckList.Instance.ActiveDeck = deck;
                    DeckManagerEvents.OnDeckSelected.Execute(deck);
                    return true;
                case "rename" when words.Length >= 2 && DeckList.Instance.ActiveDeck != null:
                    DeckList.Instance.ActiveDeck.Name = string.Join(" ", words.Skip(1));
                    return true;
                case "game":
                    GameEvents.OnGameStart.Execute();
                    return true;
                case "button":
                    plugin.OnButtonPress();
                    return true;
                case "disable":
                    if (_enabled)
                        plugin.OnUnload();
                    _enabled = false;
                    return true;
                case "enable":
                    if (!_enabled)
                        plugin.OnLoad();
                    _enabled = true;
                    return true;
                default:
                    return false;
            }
        }
    }
}
