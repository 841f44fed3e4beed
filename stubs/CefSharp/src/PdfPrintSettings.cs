// Stand-in for CefSharp's PDF settings: page size in microns, margins in points.
namespace CefSharp
{
    public sealed class PdfPrintSettings
    {
        public bool BackgroundsEnabled { get; set; }

        public bool Landscape { get; set; }

        public CefPdfPrintMarginType MarginType { get; set; }

        public int MarginLeft { get; set; }

        public int MarginRight { get; set; }

        public int MarginTop { get; set; }

        public int MarginBottom { get; set; }

        public int PageWidth { get; set; }

        public int PageHeight { get; set; }
    }
}
