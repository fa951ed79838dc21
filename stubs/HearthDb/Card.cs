// Replacement for HearthDb's card record (HearthDb is not served by NuGet): only the DbfId the plug-in reads.
namespace HearthDb
{
    public class Card
    {
        public int DbfId { get; set; }
    }
}
