// Stand-in for ExpertPdf.HtmlToPdf: the converter's PdfSecurityOptions, which its callers only hand on.
namespace ExpertPdf.HtmlToPdf
{
    public class PdfSecurityOptions
    {
    }
}
