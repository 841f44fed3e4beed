// Stand-in for IIS's directory service provider: one MIME map entry, a file extension and its content type.
namespace IISOle
{
    public interface IISMimeType
    {
        string Extension { get; set; }
        string MimeType { get; set; }
    }
}
