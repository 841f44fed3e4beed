// Stand-in for ExpertPdf.HtmlToPdf: the header at the top of each page.
namespace ExpertPdf.HtmlToPdf
{
    public class PdfHeaderOptions
    {
        public bool ShowOnFirstPage { get; set; } = true;

        public HtmlToPdfArea HtmlToPdfArea { get; set; }

        public float HeaderHeight { get; set; }

        public bool DrawHeaderLine { get; set; }
    }
}
