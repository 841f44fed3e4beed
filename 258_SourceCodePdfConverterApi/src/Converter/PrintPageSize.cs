/*
 * Lists the page size names a convert request accepts; PrintSettings matches each name, ignoring
 * case, to width and height in micrometers; a missing or unmatched name yields letter size.
 */
using System;

namespace SourceCode.PdfConverter.Api.Converter
{
    /// <summary>
    /// Print Page Size Enum
    /// </summary>
    public enum PrintPageSize
    {
        A0,
        A1,
        A2,
        A3,
        A4,
        A5,
        A6,
        A7,
        A8,
        A9,
        A10,
        ARCHA,
        ARCHB,
        ARCHC,
        ARCHD,
        ARCHE,
        B0,
        B1,
        B2,
        B3,
        B4,
        B5,
        FLSA,
        HALFLETTER,
        LEDGER,
        LEGAL,
        LETTER,
        LETTER11X17,
        NOTE
    }
}
