// Stand-in for ExpertPdf.HtmlToPdf: the text and page number at the foot of each page.
using System.Drawing;

namespace ExpertPdf.HtmlToPdf
{
    public class PdfFooterOptions
    {
        public float PageNumberTextFontSize { get; set; }

        public string PageNumberText { get; set; }

        public Color PageNumberTextColor { get; set; }

        public string PageNumberTextFontName { get; set; }

        public bool ShowPageNumber { get; set; }

        public string FooterTextFontName { get; set; }

        public string FooterText { get; set; }

        public float FooterTextFontSize { get; set; }
    }
}
