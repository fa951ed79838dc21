// Replacement for HearthDb's deckstring writer, written from the public deckstring format:
// byte 0, varint version 1, varint format, heroes, then the cards with 1, 2 and n copies,
// each group led by its length and sorted by DbfId; unsigned LEB128 varints; standard base64.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HearthDb.Enums;

namespace HearthDb.Deckstrings
{
    public class Deck
    {
        public int HeroDbfId { get; set; }
        public Dictionary<int, int> CardDbfIds { get; set; } = new Dictionary<int, int>();
        public FormatType Format { get; set; }
        public string Name { get; set; }
    }

    public static class DeckSerializer
    {
        public static string Serialize(Deck deck, bool includeComments)
        {
            using (var ms = new MemoryStream())
            {
                void Write(int value)
                {
                    var v = (uint)value;
                    do
                    {
                        var b = (byte)(v & 0x7F);
                        v >>= 7;
                        ms.WriteByte(v != 0 ? (byte)(b | 0x80) : b);
                    } while (v != 0);
                }

                ms.WriteByte(0);
                Write(1);
                Write((int)deck.Format);
                Write(1);
                Write(deck.HeroDbfId);

                var cards = deck.CardDbfIds.OrderBy(c => c.Key).ToList();
                var singles = cards.Where(c => c.Value == 1).ToList();
                var doubles = cards.Where(c => c.Value == 2).ToList();
                var multis = cards.Where(c => c.Value > 2).ToList();
                foreach (var group in new[] { singles, doubles })
                {
                    Write(group.Count);
                    foreach (var card in group)
                        Write(card.Key);
                }
                Write(multis.Count);
                foreach (var card in multis)
                {
                    Write(card.Key);
                    Write(card.Value);
                }

                var deckstring = Convert.ToBase64String(ms.ToArray());
                // With includeComments this stub adds only a "### Name" line; HearthDb's
                // serializer also writes commented class, format and card lines around the
                // deckstring.
                return includeComments ? "### " + deck.Name + "\n" + deckstring : deckstring;
            }
        }
    }
}
