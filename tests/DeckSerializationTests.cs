/*
 * Checks that DeckSerialization.BuildPayload turns an HDT deck into a deckstring payload, and that
 * it gives null for decks it cannot express. The first test packs several edge cases into one
 * deck, so one expected string covers them all; the second test shows two cases that yield null.
 */
using System.Collections.Generic;
using Hearthstone_Deck_Tracker.Hearthstone;
using Xunit;

namespace VelraVio.Deckstrings.Tests
{
    public class DeckSerializationTests
    {
        [Fact]
        public void BuildPayload_WritesTheDeckstringOfTheDeck()
        {
            // The cards trace the rules the expected string pins down: the two one-copy entries of
            // DbfId 1 become one card with two copies, the Count 0 card is written as a single,
            // and the card with DbfId 0 takes DbfId 5 from its Data.
            var deck = new Deck
            {
                Name = "Tempo Mage",
                Class = "Mage",
                Cards = new List<Card>
                {
                    new Card { DbfId = 1, Count = 1 },
                    new Card { DbfId = 1, Count = 1 },
                    new Card { DbfId = 300, Count = 0 },
                    new Card { DbfId = 40, Count = 1 },
                    new Card { DbfId = 0, Count = 3, Data = new HearthDb.Card { DbfId = 5 } },
                },
            };

            var payload = DeckSerialization.BuildPayload(deck);

            // 00, version 01, FT_STANDARD 02, one hero: 637 = FD 04; two singles in order: 40 = 28,
            // 300 = AC 02; one double: 01; one with n copies: 05 x 03.
            Assert.Equal("AAECAf0EAiisAgEBAQUD", payload.Deckstring);
            Assert.Equal("Tempo Mage", payload.Name);
            Assert.Equal("Mage", payload.HeroClass);
            // IsWildDeck is left false, which shows up as format 02 in the deckstring and as
            // Standard here.
            Assert.Equal("Standard", payload.Format);
        }

        [Fact]
        public void BuildPayload_IsNullWithoutKnownCardsOrKnownClass()
        {
            // A card with DbfId 0 and no Data counts as unknown, so a deck of only such cards
            // gives null; a class name the serializer does not know also gives null.
            var noKnownCards = new Deck { Class = "Mage", Cards = new List<Card> { new Card { DbfId = 0, Count = 1 } } };
            var unknownClass = new Deck { Class = "Jester", Cards = new List<Card> { new Card { DbfId = 1, Count = 1 } } };

            Assert.Null(DeckSerialization.BuildPayload(noKnownCards));
            Assert.Null(DeckSerialization.BuildPayload(unknownClass));
        }
    }
}
