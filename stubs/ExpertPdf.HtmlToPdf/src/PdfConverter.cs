// Stand-in for ExpertPdf.HtmlToPdf: converts HTML to a PDF document. It lays out no HTML: the
// text between the tags, a row of a table or a block a line, goes onto A4 pages in Helvetica,
// with the header from the second page on where asked and the footer text and page number.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ExpertPdf.HtmlToPdf
{
    public class PdfConverter
    {
        const int LinesPerPage = 60;

        public string LicenseKey { get; set; }

        public RenderingEngine RenderingEngine { get; set; }

        public PdfDocumentOptions PdfDocumentOptions { get; } = new PdfDocumentOptions();

        public PdfFooterOptions PdfFooterOptions { get; } = new PdfFooterOptions();

        public PdfHeaderOptions PdfHeaderOptions { get; } = new PdfHeaderOptions();

        /// <summary>
        /// Security, document info, bookmarks and excluded regions are stored only: the output is
        /// never encrypted and has no outline, unlike the library's.
        /// </summary>
        public PdfSecurityOptions PdfSecurityOptions { get; } = new PdfSecurityOptions();

        public PdfDocumentInfo PdfDocumentInfo { get; } = new PdfDocumentInfo();

        public PdfBookmarkOptions PdfBookmarkOptions { get; } = new PdfBookmarkOptions();

        public HtmlExcludedRegionsOptions HtmlExcludedRegionsOptions { get; } = new HtmlExcludedRegionsOptions();

        /// <summary>
        /// Page width and height are stored only; every page is A4 portrait with at most 60 text
        /// lines, whereas the library sizes its rendering by these values.
        /// </summary>
        public int PageWidth { get; set; }

        public int PageHeight { get; set; }

        public bool UsePrintCSSMediaType { get; set; }

        public bool OptimizePdfPageBreaks { get; set; }

        public int NavigationTimeout { get; set; }

        public int ConversionDelay { get; set; }

        public bool ActiveXEnabled { get; set; }

        public bool ActiveXEnabledInImage { get; set; }

        /// <summary>
        /// No script or ActiveX control ever runs here, since the HTML is only stripped to text
        /// rather than rendered in a browser engine as the library does.
        /// </summary>
        public bool ScriptsEnabled { get; set; }

        public bool ScriptsEnabledInImage { get; set; }

        /// <summary>
        /// The base URL only resolves the page's links, which this stand-in does not follow.
        /// </summary>
        public byte[] GetPdfBytesFromHtmlString(string html, string baseUrl)
        {
            return GetPdfBytesFromHtmlString(html);
        }

        public byte[] GetPdfBytesFromUrl(string url)
        {
            using (var client = new WebClient { Credentials = CredentialCache.DefaultNetworkCredentials })
                return GetPdfBytesFromHtmlString(client.DownloadString(url));
        }

        public byte[] GetPdfBytesFromUrl(string url, string baseUrl)
        {
            return GetPdfBytesFromUrl(url);
        }

        public byte[] GetPdfBytesFromHtmlString(string html)
        {
            var lines = TextLines(html);
            var pages = new List<List<string>>();
            for (int i = 0; i == 0 || i < lines.Count; i += LinesPerPage)
                pages.Add(lines.GetRange(i, System.Math.Min(LinesPerPage, lines.Count - i)));

            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content for each page.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var kids = new StringBuilder();
            for (int p = 0; p < pages.Count; p++)
            {
                var content = new StringBuilder("BT /F1 10 Tf 14 TL 40 800 Td\n");
                if (PdfDocumentOptions.ShowHeader && PdfHeaderOptions.HtmlToPdfArea != null && (p > 0 || PdfHeaderOptions.ShowOnFirstPage))
                    content.Append(Show(string.Join(" ", TextLines(PdfHeaderOptions.HtmlToPdfArea.HtmlCode)))).Append(Show(string.Empty));
                foreach (string line in pages[p])
                    content.Append(Show(line));
                content.Append("ET\n");
                if (PdfDocumentOptions.ShowFooter)
                {
                    string footer = PdfFooterOptions.FooterText ?? string.Empty;
                    if (PdfFooterOptions.ShowPageNumber)
                        footer += "   " + PdfFooterOptions.PageNumberText + " " + (p + 1);
                    content.Append("BT /F1 8 Tf 40 30 Td ").Append(Literal(footer)).Append(" Tj ET\n");
                }
                int page = objects.Count + 1;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (page + 1) + " 0 R >>");
                objects.Add("<< /Length " + Encoding.ASCII.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "endstream");
                kids.Append(page).Append(" 0 R ");
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>";

            using (var stream = new MemoryStream())
            {
                var offsets = new List<long>();
                Write(stream, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(stream.Position);
                    Write(stream, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = stream.Position;
                var table = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                    table.Append(offset.ToString("0000000000", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                table.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                Write(stream, table.ToString());
                return stream.ToArray();
            }
        }

        static List<string> TextLines(string html)
        {
            string text = Regex.Replace(html ?? string.Empty, @"<(style|script|head)[^>]*>.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</(td|th)>", "  ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(tr|div|p|h\d|li|table)>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            var lines = new List<string>();
            foreach (string line in text.Split('\n'))
            {
                string trimmed = Regex.Replace(line, @"[ \t\r]+", " ").Trim();
                if (trimmed.Length > 0)
                    lines.Add(trimmed);
            }
            return lines;
        }

        static string Show(string line)
        {
            return Literal(line) + " Tj T*\n";
        }

        static string Literal(string text)
        {
            var literal = new StringBuilder("(");
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\')
                    literal.Append('\\');
                // Characters beyond ASCII come out as '?', where the library renders the page's
                // own text.
                literal.Append(c < 128 ? c : '?');
            }
            return literal.Append(')').ToString();
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
