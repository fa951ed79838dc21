/*
 * Turns a Hearthstone Deck Tracker deck into the fields posted to the ingest endpoint.
 * BuildPayload merges card counts by DBF id, takes a hero DBF id from the deck's class name,
 * settles on a format, and encodes all three with HearthDb's deckstring serializer.
 * ResolveHeroDbfId, HeroDbfIdForClass and FormatToString are helpers it calls. Any missing piece
 * gives null rather than a partial payload: no usable cards, an unknown class, an empty encoding,
 * or an exception. Callers therefore need only one null check.
 */
using System;
using System.Collections.Generic;
using Hearthstone_Deck_Tracker.Hearthstone;

namespace VelraVio.Deckstrings
{
    /// <summary>
    /// The body shape sent on POST to the ingest endpoint.
    ///   { deckstring, name, hero_class, format }
    /// </summary>
    internal sealed class DeckPayload
    {
        /// <summary>
        /// Trimmed output of the serializer; never empty on a payload that BuildPayload returns.
        /// </summary>
        public string Deckstring;
        public string Name;
        public string HeroClass;
        /// <summary>
        /// One of "Wild", "Standard", "Classic", "Twist" or "Unknown", as produced by
        /// FormatToString.
        /// </summary>
        public string Format;
    }

    internal static class DeckSerialization
    {
        /// <summary>
        /// Build a payload for the given HDT deck, or null on failure.
        /// </summary>
        public static DeckPayload BuildPayload(Deck deck)
        {
            if (deck == null) return null;

            try
            {
                // Collect DBFIds per card, falling back to Card.Data.DbfId when
                // the card itself has none. If nothing resolves, skip the push.
                var cards = new Dictionary<int, int>();
                if (deck.Cards != null)
                {
                    foreach (var card in deck.Cards)
                    {
                        if (card == null) continue;
                        var dbfId = card.DbfId;
                        if (dbfId <= 0 && card.Data != null) dbfId = card.Data.DbfId;
                        if (dbfId <= 0) continue;

                        // A count of zero or less is taken as one copy, and repeated entries for
                        // one id are summed; e.g. two entries for id 100 with counts 2 and 0 give
                        // {100: 3}.
                        var count = card.Count > 0 ? card.Count : 1;
                        if (cards.ContainsKey(dbfId))
                            cards[dbfId] += count;
                        else
                            cards[dbfId] = count;
                    }
                }
                if (cards.Count == 0) return null;

                // Comes only from the class name, so a blank or unrecognised class gives 0 and
                // aborts the whole payload.
                var heroDbfId = ResolveHeroDbfId(deck);
                if (heroDbfId <= 0) return null;

                HearthDb.Enums.FormatType formatType;
                try
                {
                    formatType = deck.GuessFormatType();
                }
                catch
                {
                    // Used when GuessFormatType throws, so this path can only yield Wild or
                    // Standard, never Classic or Twist.
                    formatType = deck.IsWildDeck ? HearthDb.Enums.FormatType.FT_WILD : HearthDb.Enums.FormatType.FT_STANDARD;
                }

                var hdb = new HearthDb.Deckstrings.Deck
                {
                    HeroDbfId = heroDbfId,
                    CardDbfIds = cards,
                    Format = formatType,
                    Name = deck.Name,
                };

                // `false` → no trailing "#"/"###" comment lines.
                var encoded = HearthDb.Deckstrings.DeckSerializer.Serialize(hdb, false);
                // An empty or whitespace encoding counts as failure, the same as having no cards.
                if (string.IsNullOrWhiteSpace(encoded)) return null;
                encoded = encoded.Trim();

                return new DeckPayload
                {
                    Deckstring = encoded,
                    Name = deck.Name ?? string.Empty,
                    HeroClass = deck.Class ?? string.Empty,
                    Format = FormatToString(formatType),
                };
            }
            catch (Exception ex)
            {
                // Exceptions from HearthDb or from deck properties are logged and reported as
                // null, like every other failure here.
                Log.Error($"[MiveVan] BuildPayload failed: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Resolve the hero DBFId from the deck's class string. The outer
        /// BuildPayload double-checks the result is non-zero before spending
        /// the network call.
        /// </summary>
        private static int ResolveHeroDbfId(Deck deck)
        {
            // A blank class skips the lookup and falls through to 0.
            if (!string.IsNullOrWhiteSpace(deck.Class))
            {
                var heroDbfId = HeroDbfIdForClass(deck.Class);
                if (heroDbfId > 0) return heroDbfId;
            }

            return 0;
        }

        /// <summary>
        /// Hero DBFIds of the base-game heroes, one per class.
        /// </summary>
        private static int HeroDbfIdForClass(string className)
        {
            // Trimming, removing spaces and lowercasing make "Demon Hunter", " demonhunter " and
            // "DemonHunter" all match "demonhunter"; an empty or unknown name reaches the default
            // and returns 0.
            switch ((className ?? string.Empty).Trim().Replace(" ", string.Empty).ToLowerInvariant())
            {
                case "warrior":     return 7;
                case "shaman":      return 1066;
                case "rogue":       return 930;
                case "paladin":     return 671;
                case "hunter":      return 31;
                case "druid":       return 274;
                case "warlock":     return 893;
                case "mage":        return 637;
                case "priest":      return 813;
                case "demonhunter": return 56550;
                case "deathknight": return 78065;
                default:            return 0;
            }
        }

        /// <summary>
        /// Produces the format label sent in the payload; any enum value not listed becomes
        /// "Unknown".
        /// </summary>
        private static string FormatToString(HearthDb.Enums.FormatType format)
        {
            switch (format)
            {
                case HearthDb.Enums.FormatType.FT_WILD:     return "Wild";
                case HearthDb.Enums.FormatType.FT_STANDARD: return "Standard";
                case HearthDb.Enums.FormatType.FT_CLASSIC:  return "Classic";
                case HearthDb.Enums.FormatType.FT_TWIST:    return "Twist";
                default:                                    return "Unknown";
            }
        }
    }
}
