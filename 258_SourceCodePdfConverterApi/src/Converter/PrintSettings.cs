using CefSharp;
using SourceCode.PdfConverter.Api.Controllers.Models;
using System;
using System.Linq;

namespace SourceCode.PdfConverter.Api.Converter
{
    /// <summary>
    /// Print Settings
    /// </summary>
    public class PrintSettings
    {
        /// <summary>
        /// Device/Document Resolution value defined in "Dots Per Inch".<br />
        /// DPI is expected to be constant regardless the display settings of the device where the document is rendered or printed.<br />
        /// For this reason, the font size in the browser controls this value to be always "96" (or somewhere near that number).
        /// </summary>
        public const int DPI = 96;

        /// <summary>
        /// Printer's Resolution value defined in "Points Per Inch.<br />
        /// Each "Point" is equivalent to 1/72nd of an inch
        /// </summary>
        public const int PPI = 72;

        /// <summary>
        /// Measure of micrometers
        /// </summary>
        public const int MICRONS_PER_MM = 1000;

        /// <summary>
        /// Exact number of millimeters in one inch; the micron conversions below multiply by it.
        /// </summary>
        public const double MM_PER_INCHE = 25.4;

        /// <summary>
        /// Value set in millimeters
        /// </summary>
        public const double DOTS_PER_MM = DPI / MM_PER_INCHE;

        /// <summary>
        /// Print Page in Landscape orientation
        /// </summary>
        public bool Landscape { get; set; } = false;

        /// <summary>
        /// Print margin type
        /// </summary>
        public PrintMarginType MarginType { get; set; }

        /// <summary>
        /// Print margin Left
        /// </summary>
        public int MarginLeft { get; set; }

        /// <summary>
        /// Print margin right
        /// </summary>
        public int MarginRight { get; set; }

        /// <summary>
        /// Print margin top
        /// </summary>
        public int MarginTop { get; set; }

        /// <summary>
        /// Print margin bottom
        /// </summary>
        public int MarginBottom { get; set; }

        /// <summary>
        /// Print page width
        /// </summary>
        public int PageWidth { get; set; }

        /// <summary>
        /// Print page height
        /// </summary>
        public int PageHeight { get; set; }

        /// <summary>
        /// Print page size
        /// </summary>
        public string PageSize { get; set; }

        /// <summary>
        /// Initializes Print Settings
        /// </summary>
        /// <param name="convertRequest">HTTP POST body</param>
        public PrintSettings(ConvertRequest convertRequest)
        {
            PageSize = convertRequest?.PageSize;
            // The match ignores case. A null orientation, or "Portrait", leaves the page in
            // portrait.
            Landscape = convertRequest.PageOrientation?.ToUpperInvariant() == PrintPageOrientation.Landscape.ToString().ToUpperInvariant();

            // Page sizes arrive in microns as portrait width and height. The callback runs once
            // and swaps them for landscape, which is why the PDF settings below always send
            // Landscape = false.
            SetPortraitPageDimensionsFromPageSize(convertRequest?.PageSize, (width, height) =>
            {
                if (Landscape)
                {
                    // Invert width and height for landscape
                    PageWidth = height;
                    PageHeight = width;
                }
                else
                {
                    PageWidth = width;
                    PageHeight = height;
                }
            });

            // Always Custom, so the four margin values taken from the request are the ones used.
            MarginType = PrintMarginType.Custom;
            // Margins stay in points here, while page width and height are in microns.
            MarginLeft = convertRequest.LeftMargin;
            MarginRight = convertRequest.RightMargin;
            MarginTop = convertRequest.TopMargin;
            MarginBottom = convertRequest.BottomMargin;

            // Runs at construction, so a request whose side margins leave no printable width
            // throws before any converter is built.
            ValidateMargins();
        }

        /// <summary>
        /// Validates whether the total Margins are bigger than the Print Page
        /// </summary>
        /// <exception cref="Exception">if the total Margins are bigger than the Print Page</exception>
        public void ValidateMargins()
        {
            // Printable width in microns left after both side margins. A4 portrait with 72pt on
            // each side: 210000 - 25400 - 25400 = 159200.
            var marginTotal = PageWidth - GetMicronsFromPoints(MarginLeft) - GetMicronsFromPoints(MarginRight);

            // Zero left over is rejected as well as negative.
            if (marginTotal <= 0)
            {
                // Integer division gives whole millimeters, so 215900 microns is reported as
                // 215mm.
                var errorMessage = $"Total margins (MarginLeft:{MarginLeft}pt, MarginRight:{MarginRight}pt) are bigger than the Page Width:{PageWidth / MICRONS_PER_MM}mm";
                Serilog.Log.Error("ValidateMargins " + errorMessage);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Creates a PDF Settings object
        /// </summary>
        public PdfPrintSettings ConvertToPdfPrintSettings()
        {
            // Checked again because every property is settable after construction.
            ValidateMargins();

            // MarginType is mapped by name, so each PrintMarginType name must exist in
            // CefPdfPrintMarginType or Enum.Parse throws. Page size goes out in microns and
            // margins in points.
            return new PdfPrintSettings
            {
                BackgroundsEnabled = true,
                Landscape = false, // Landscape is handled separately
                MarginType = (CefPdfPrintMarginType)Enum.Parse(typeof(CefPdfPrintMarginType), MarginType.ToString()),
                MarginLeft = MarginLeft,
                MarginRight = MarginRight,
                MarginTop = MarginTop,
                MarginBottom = MarginBottom,
                PageWidth = PageWidth,
                PageHeight = PageHeight
            };
        }

        /// <summary>
        /// Gets micrometers from millimeters
        /// </summary>
        /// <param name="value">Millimeters value to convert</param>
        public static int GetMicronsFromMillimeters(int value)
        {
            // Plain int arithmetic. Inputs above 2147483 mm overflow the int range.
            return value * MICRONS_PER_MM;
        }

        /// <summary>
        /// Gets micrometers from inches
        /// </summary>
        /// <param name="value">Inches value to convert</param>
        public static int GetMicronsFromInches(double value)
        {
            // Floors to a whole micron. 1 inch gives 25400.
            return (int)Math.Floor(value * MM_PER_INCHE * MICRONS_PER_MM);
        }

        /// <summary>
        /// Gets micrometers from points
        /// </summary>
        /// <param name="value">Points value to convert</param>
        public static int GetMicronsFromPoints(int value)
        {
            // Points are floored to whole inches before converting. 100pt becomes 1 inch (25400
            // microns), and 71pt becomes 0.
            var inch = (int)Math.Floor(value / (decimal)PPI);
            var microns = GetMicronsFromInches(inch);
            return microns;
        }

        /// <summary>
        /// Gets points from micrometers
        /// </summary>
        /// <param name="value">Micrometers value to convert</param>
        public static int GetPointsFromMicrometers(int value)
        {
            // Reverse of the above but without whole-inch rounding. 25400 microns gives 72 points.
            var inch = value / MM_PER_INCHE / MICRONS_PER_MM;
            var points = (int)Math.Floor(inch * PPI);
            return points;
        }

        /// <summary>
        /// Returns the dimensions of a PDF page based on the desired Print Page Size<br />
        /// Sizes are expected to be provided and returned in micrometers
        /// </summary>
        /// <param name="pageSize">A known Print Page Size</param>
        /// <param name="callback">A callback containing:<br />
        /// First argument:   width<br />
        /// Second argument:  height
        /// </param>
        public static void SetPortraitPageDimensionsFromPageSize(string pageSize, Action<int, int> callback)
        {
            // letter
            int height = GetMicronsFromInches(11);
            int width = GetMicronsFromInches(8.5);

            // Case-insensitive against the uppercase enum names, so "a4" matches A4. A null or
            // unmatched size keeps the letter defaults above.
            switch (pageSize?.ToUpperInvariant())
            {
                case nameof(PrintPageSize.A0):
                    height = GetMicronsFromMillimeters(1189);
                    width = GetMicronsFromMillimeters(841);
                    break;

                case nameof(PrintPageSize.A1):
                    height = GetMicronsFromMillimeters(841);
                    width = GetMicronsFromMillimeters(594);
                    break;

                case nameof(PrintPageSize.A2):
                    height = GetMicronsFromMillimeters(594);
                    width = GetMicronsFromMillimeters(420);
                    break;

                case nameof(PrintPageSize.A3):
                    height = GetMicronsFromMillimeters(420);
                    width = GetMicronsFromMillimeters(297);
                    break;

                case nameof(PrintPageSize.A4):
                    height = GetMicronsFromMillimeters(297);
                    width = GetMicronsFromMillimeters(210);
                    break;

                case nameof(PrintPageSize.A5):
                    height = GetMicronsFromMillimeters(210);
                    width = GetMicronsFromMillimeters(148);
                    break;

                case nameof(PrintPageSize.A6):
                    height = GetMicronsFromMillimeters(148);
                    width = GetMicronsFromMillimeters(105);
                    break;

                case nameof(PrintPageSize.A7):
                    height = GetMicronsFromMillimeters(105);
                    width = GetMicronsFromMillimeters(74);
                    break;

                case nameof(PrintPageSize.A8):
                    height = GetMicronsFromMillimeters(74);
                    width = GetMicronsFromMillimeters(52);
                    break;

                case nameof(PrintPageSize.A9):
                    height = GetMicronsFromMillimeters(52);
                    width = GetMicronsFromMillimeters(37);
                    break;

                case nameof(PrintPageSize.A10):
                    height = GetMicronsFromMillimeters(37);
                    width = GetMicronsFromMillimeters(26);
                    break;

                case nameof(PrintPageSize.ARCHA):
                    height = GetMicronsFromInches(12);
                    width = GetMicronsFromInches(9);
                    break;

                case nameof(PrintPageSize.ARCHB):
                    height = GetMicronsFromInches(18);
                    width = GetMicronsFromInches(12);
                    break;

                case nameof(PrintPageSize.ARCHC):
                    height = GetMicronsFromInches(24);
                    width = GetMicronsFromInches(18);
                    break;

                case nameof(PrintPageSize.ARCHD):
                    height = GetMicronsFromInches(34);
                    width = GetMicronsFromInches(22);
                    break;

                case nameof(PrintPageSize.ARCHE):
                    height = GetMicronsFromInches(44);
                    width = GetMicronsFromInches(34);
                    break;

                // B sizes come from one-decimal inch values, unlike the A sizes, which use whole
                // millimeters.
                case nameof(PrintPageSize.B0):
                    height = GetMicronsFromInches(55.7);
                    width = GetMicronsFromInches(39.4);
                    break;

                case nameof(PrintPageSize.B1):
                    height = GetMicronsFromInches(39.4);
                    width = GetMicronsFromInches(27.8);
                    break;

                case nameof(PrintPageSize.B2):
                    height = GetMicronsFromInches(27.8);
                    width = GetMicronsFromInches(19.7);
                    break;

                case nameof(PrintPageSize.B3):
                    height = GetMicronsFromInches(19.7);
                    width = GetMicronsFromInches(13.9);
                    break;

                case nameof(PrintPageSize.B4):
                    height = GetMicronsFromInches(13.9);
                    width = GetMicronsFromInches(9.8);
                    break;

                case nameof(PrintPageSize.B5):
                    height = GetMicronsFromInches(9.8);
                    width = GetMicronsFromInches(6.9);
                    break;

                case nameof(PrintPageSize.FLSA):
                    height = GetMicronsFromInches(13);
                    width = GetMicronsFromInches(8.5);
                    break;

                // This size and LEDGER are listed wider than tall, so the landscape swap makes
                // them taller than wide.
                case nameof(PrintPageSize.HALFLETTER):
                    height = GetMicronsFromInches(5.5);
                    width = GetMicronsFromInches(8.5);
                    break;

                case nameof(PrintPageSize.LEDGER):
                    height = GetMicronsFromInches(11);
                    width = GetMicronsFromInches(17);
                    break;

                case nameof(PrintPageSize.LEGAL):
                    height = GetMicronsFromInches(14);
                    width = GetMicronsFromInches(8.5);
                    break;

                case nameof(PrintPageSize.LETTER):
                    height = GetMicronsFromInches(11);
                    width = GetMicronsFromInches(8.5);
                    break;

                case nameof(PrintPageSize.LETTER11X17):
                    height = GetMicronsFromInches(17);
                    width = GetMicronsFromInches(11);
                    break;

                case nameof(PrintPageSize.NOTE):
                    height = GetMicronsFromInches(10);
                    width = GetMicronsFromInches(7.5);
                    break;
            }

            // Always called exactly once, synchronously, with width first and height second.
            callback.Invoke(width, height);
        } // SetPortraitPageDimensionsFromPageSize
    }
}
