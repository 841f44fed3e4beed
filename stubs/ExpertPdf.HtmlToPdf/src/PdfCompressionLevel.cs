// Stand-in for ExpertPdf.HtmlToPdf: how much the document's streams are compressed.
namespace ExpertPdf.HtmlToPdf
{
    public enum PdfCompressionLevel
    {
        Normal,
        NoCompression,
        Best
    }
}
