// Stand-in for ExpertPdf.HtmlToPdf: the converter's PdfDocumentInfo, which its callers only hand on.
namespace ExpertPdf.HtmlToPdf
{
    public class PdfDocumentInfo
    {
    }
}
