/*
 * Serializable holder for number formatting options: a pattern, the culture's number format, and
 * percent and red-on-negative flags.
 */
using System;
using System.Globalization;

namespace SourceCode.Forms.Controls.Web.Utility
{
    [Serializable]
    public class FormattingInfo
    {
        public Boolean isPercent { get; set; }
        public String Pattern { get; set; }

        public NumberFormatInfo FormatInfo { get; set; }

        public bool isRedOnNegative { get; set; }

    }
}
