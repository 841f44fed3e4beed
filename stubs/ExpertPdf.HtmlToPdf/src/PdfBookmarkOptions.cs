// Stand-in for ExpertPdf.HtmlToPdf: the converter's PdfBookmarkOptions, which its callers only hand on.
namespace ExpertPdf.HtmlToPdf
{
    public class PdfBookmarkOptions
    {
    }
}
