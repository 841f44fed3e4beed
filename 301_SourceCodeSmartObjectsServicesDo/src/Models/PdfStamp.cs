/*
 * Describes one stamp for PDF output, combining targets, a StampPosition, a Font and a StampSize
 * with text, type and colour settings; AdhocDdpOutputOptions carries a list of these.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class PdfStamp
    {
        public IEnumerable<StampTarget> targets { get; set; }

        public StampPosition position { get; set; }

        /// <summary>
        /// A non-nullable float, so an unset opacity is 0.
        /// </summary>
        public float opacity { get; set; }

        public string backgroundColor { get; set; }

        public int? backgroundPadding { get; set; }

        public Font font { get; set; }

        public StampSize size { get; set; }

        public string scaleBy { get; set; }

        public string text { get; set; }

        public string type { get; set; }

        public int? order { get; set; }
    }
}
