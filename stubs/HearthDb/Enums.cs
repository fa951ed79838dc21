// Replacement for HearthDb's enums: the format values the deckstring format writes.
namespace HearthDb.Enums
{
    public enum FormatType
    {
        FT_UNKNOWN = 0,
        FT_WILD = 1,
        FT_STANDARD = 2,
        FT_CLASSIC = 3,
        FT_TWIST = 4,
    }
}
