// Stand-in for IIS's directory service provider: a new MIME map entry, added to a metabase MimeMap property.
namespace IISOle
{
    public class MimeMapClass : IISMimeType
    {
        public string Extension { get; set; }
        public string MimeType { get; set; }
    }
}
