/*
 * Encodes fonts into compact numeric codes and measures text widths from cached per-character
 * sizes. A family code is an index into a list of known families, which grows as new families are
 * encoded. A weight code is an index into a fixed weight list, and a style code is 0 or 1.
 * PackFont combines the three codes into the upper bits of a uint. Measure then puts a character
 * in the lower 16 bits and uses the result as a cache key for sizes measured once with a TextBlock
 * and scaled per font size.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;
namespace C1.Silverlight.RichTextBox
{
    internal static class TextHelper
    {
        /// <summary>
        /// Keyed by packed font ORed with the character. Values are sizes at font size 1.
        /// </summary>
        private static Dictionary<uint, Sizef> _charSizes = new Dictionary<uint, Sizef>();
        /// <summary>
        /// A family's list index is its family code. Entries added by EncodeFamily go to the end,
        /// so existing codes stay stable.
        /// </summary>
        private static List<FontFamilyInfo> _families = new List<FontFamilyInfo>()
        {
            // nominal font typically used on mobile devices
            // multiline texboxes use /0 which contains the browser default font
            new FontFamilyInfo() {
                // Entry 0's baseline and x-height also serve as the metrics for any family that
                // EncodeFamily appends.
                FontFamily = new FontFamily("Portable User Interface"),
                Baseline = 0.714f, XHeight = 0.53f
            },

            new FontFamilyInfo() {
                FontFamily = new FontFamily("Arial"),
                Baseline = 0.788f, XHeight = 0.52f
            },
            new FontFamilyInfo() {
                FontFamily = new FontFamily("Arial Black"), 
                Baseline = 0.781f, XHeight = 0.519f
            },
            new FontFamilyInfo() {
                FontFamily = new FontFamily("Comic Sans MS"), 
                Baseline = 0.79f, XHeight = 0.532f
            },
            new FontFamilyInfo() {
                FontFamily = new FontFamily("Courier New"),
                Baseline = 0.736f, XHeight = 0.424f
            },
            new FontFamilyInfo() {
                FontFamily = new FontFamily("Lucida Grande"),
                Baseline = 0.714f, XHeight = 0.53f
            },
            new FontFamilyInfo() {
                FontFamily = new FontFamily("Lucida Sans Unicode"),
                Baseline = 0.714f, XHeight = 0.53f
            },
            new FontFamilyInfo() {
                FontFamily = new FontFamily("Times New Roman"), 
                Baseline = 0.775f, XHeight = 0.448f
            },
            new FontFamilyInfo() {
                FontFamily = new FontFamily("Trebuchet MS"), 
                Baseline = 0.809f, XHeight = 0.522f 
            },
            new FontFamilyInfo() {
                FontFamily = new FontFamily("Verdana"), 
                Baseline = 0.827f, XHeight = 0.545f
            },
        };

        /// <summary>
        /// A weight's index here is its weight code, so FontWeights.Bold encodes as 1.
        /// </summary>
        private static List<FontWeight> _fontWeights = new List<FontWeight>() {
            FontWeights.Black,
            FontWeights.Bold,
            FontWeights.ExtraBlack,
            FontWeights.ExtraBold,
            FontWeights.ExtraLight,
            FontWeights.Light,
            FontWeights.Medium,
            FontWeights.Normal,
            FontWeights.SemiBold,
            FontWeights.Thin,
        };

        public static List<FontFamilyInfo> Families { get { return _families; } }

        /// <summary>
        /// Packed layout: bits 0–15 hold a character, bits 16–19 the weight code, bit 20 the style,
        /// and bits 21 and up the family code.
        /// </summary>
        internal const int weightBits = 4;
        internal const int styleBits = 1;
        internal const int charBits = 16;

        /// <summary>
        /// Declared after _families and _fontWeights because static initializers run in textual
        /// order and this one reads both lists.
        /// </summary>
        public static readonly uint DefaultFontPack =
            PackFont(
                EncodeFamily(DefaultFontFamily),
                EncodeWeight(FontWeights.Normal),
                EncodeStyle(FontStyles.Normal));

        public static uint PackFont(uint family, uint weight, uint style)
        {
            // Example: family 2, weight 1, style 1 gives (1 ^ 16 ^ 64) << 16 = 81 << 16. Unpacking
            // recovers family 81 >> 5 = 2, style (81 >> 4) & 1 = 1 and weight 81 & 15 = 1.
            return (((weight ^ (style << weightBits)) ^ (family << (weightBits + styleBits))) << charBits);
        }

        public static void UnpackFont(uint fontpack, out uint family, out uint weight, out uint style)
        {
            family = fontpack >> (styleBits + weightBits + charBits);
            style = (fontpack >> (weightBits + charBits)) & 1;
            weight = (fontpack >> charBits) & 15;
        }

        public static Sizef Measure(char c, uint fontpack, float fontsize)
        {
            Sizef size;
            // The packed font leaves its low 16 bits zero, so XOR with the character fills them
            // and makes a distinct key per font and character.
            var charpack = fontpack ^ c;
            if (_charSizes.TryGetValue(charpack, out size))
            {
                // A cache hit scales the unit size by fontsize. Example: a stored width of 0.5 at
                // size 12 gives 6.
                return new Sizef(size.Width * fontsize, size.Height * fontsize);
            }

            // On a miss, only weight code 1 measures bold; every other weight code measures as
            // normal.
            uint family, weight, style;
            TextHelper.UnpackFont(fontpack, out family, out weight, out style);

            // measure font to get a reasonable approximation
            var textBlock = new TextBlock()
            {
                FontFamily = DecodeFamily(family),
                FontWeight = weight == 1 ? FontWeights.Bold : FontWeights.Normal,
                FontStyle = style == 1 ? FontStyles.Italic : FontStyles.Normal,
                FontSize = fontsize,
                Text = c.ToString(),
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                LineHeight = fontsize
            };

            // WPF sizes a text block only when it is measured (Silverlight did on setting its text).
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            size.Width = (float)textBlock.DesiredSize.Width;
            size.Height = (float)textBlock.DesiredSize.Height;

            // Stored divided by fontsize, so one entry serves every size of the same font and
            // character. The current call returns the unscaled measured size.
            _charSizes.Add(charpack, new Sizef(size.Width / fontsize, size.Height / fontsize));
            return size;
        }

        public static float Measure(C1Run run, int start, int end)
        {
            var font = PackFont(run.FontFamilyCode, run.FontWeightCode, run.FontStyleCode);
            var fontSize = (float)run.FontSize;
            var width = 0.0f;

            for (var i = start; i < end; i++)
            {
                var ch = run.Text[i];
                // Newlines are measured as spaces. The width is the sum of the characters from
                // start up to, but excluding, end.
                width += Measure(ch == '\n' ? ' ' : ch, font, fontSize).Width;
            }

            return width;
        }

        public static uint EncodeFamily(FontFamily family)
        {
            // A null family is treated as the default family before lookup.
            family = family ?? DefaultFontFamily;
            for (uint i = 0; i < _families.Count; i++)
            {
                var info = _families[(int)i];
                if (info.FontFamily.Equals(family)) return i;
            }
            // An unknown family is appended with entry 0's metrics, and its new index becomes its
            // code.
            _families.Add(new FontFamilyInfo()
            {
                FontFamily = family,
                Baseline = _families[0].Baseline,
                XHeight = _families[0].XHeight
            });
            return (uint)_families.Count - 1;
        }

        public static FontFamily DecodeFamily(uint familyCode)
        {
            return _families[(int)familyCode].FontFamily;
        }

        public static FontFamilyInfo GetFontFamilyInfo(uint familyCode)
        {
            return _families[(int)familyCode];
        }

        public static uint EncodeWeight(FontWeight weight)
        {
            // The code is the weight's position in _fontWeights.
            return (uint)_fontWeights.IndexOf(weight);
        }

        public static FontWeight DecodeWeight(uint code)
        {
            return _fontWeights[(int)code];
        }

        public static uint EncodeStyle(FontStyle value)
        {
            return value == FontStyles.Italic ? (uint)1 : (uint)0;
        }

        public static FontStyle DecodeStyle(uint code)
        {
            return code == 1 ? FontStyles.Italic : FontStyles.Normal;
        }

        /// <summary>
        /// Creates a new TextBlock on every call and returns its family.
        /// </summary>
        public static FontFamily DefaultFontFamily { get { return new TextBlock().FontFamily; } }

        public static string NormalizeNewlines(string input)
        {
            // Example: "a\r\nb\rc" becomes "a\nb\nc"; null becomes an empty string.
            return input != null ? input.Replace("\r\n", "\n").Replace('\r', '\n') : "";
        }
    }
}
