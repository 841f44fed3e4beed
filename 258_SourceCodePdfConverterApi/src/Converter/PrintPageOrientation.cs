using System;

namespace SourceCode.PdfConverter.Api.Converter
{
    /// <summary>
    /// Print Page Orientation
    /// </summary>
    public enum PrintPageOrientation
    {
        /// <summary>
        /// Landscape
        /// </summary>
        Landscape,

        /// <summary>
        /// Portrait
        /// </summary>
        Portrait
    }
}
