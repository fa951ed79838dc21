// Stand-in for HDT's deck model and deck list: the members the plug-in reads, and a settable
// active deck that raises ActiveDeckChanged as HDT does when the player picks a deck.
using System;
using System.Collections.Generic;
using Hearthstone_Deck_Tracker.Hearthstone;
using HearthDb.Enums;

namespace Hearthstone_Deck_Tracker
{
    public class DeckList
    {
        public static DeckList Instance { get; } = new DeckList();

        private Deck _activeDeck;

        public event Action<Deck> ActiveDeckChanged;

        public Deck ActiveDeck
        {
            get => _activeDeck;
            set
            {
                _activeDeck = value;
                ActiveDeckChanged?.Invoke(value);
            }
        }
    }
}

namespace Hearthstone_Deck_Tracker.Hearthstone
{
    public class Deck
    {
        public Guid DeckId { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Class { get; set; }
        public bool IsWildDeck { get; set; }
        public List<Card> Cards { get; set; } = new List<Card>();

        public FormatType GuessFormatType() => IsWildDeck ? FormatType.FT_WILD : FormatType.FT_STANDARD;
    }

    public class Card
    {
        public int DbfId { get; set; }
        public int Count { get; set; }
        public HearthDb.Card Data { get; set; }
    }
}
