// Stand-in for ExpertPdf.HtmlToPdf: how the document's pages are laid out.
namespace ExpertPdf.HtmlToPdf
{
    public class PdfDocumentOptions
    {
        public bool EmbedFonts { get; set; }

        public bool JpegCompressionEnabled { get; set; }

        public bool LiveUrlsEnabled { get; set; }

        public bool AutoSizePdfPage { get; set; }

        /// <summary>
        /// Besides ShowHeader and ShowFooter, the converter reads none of these options, so
        /// margins, size, fitting and compression leave the A4 output unchanged.
        /// </summary>
        public int TopMargin { get; set; }

        public bool ShowFooter { get; set; }

        public bool ShowHeader { get; set; }

        public bool FitWidth { get; set; }

        public bool FitHeight { get; set; }

        public bool GenerateSelectablePdf { get; set; }

        public PdfPageSize PdfPageSize { get; set; }

        public PDFPageOrientation PdfPageOrientation { get; set; }

        public PdfCompressionLevel PdfCompressionLevel { get; set; }

        public int LeftMargin { get; set; }

        public int RightMargin { get; set; }

        public int BottomMargin { get; set; }
    }
}
