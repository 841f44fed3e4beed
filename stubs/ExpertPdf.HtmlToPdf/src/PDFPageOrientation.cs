// Stand-in for ExpertPdf.HtmlToPdf: how the pages are turned.
namespace ExpertPdf.HtmlToPdf
{
    public enum PDFPageOrientation
    {
        Portrait,
        Landscape
    }
}
