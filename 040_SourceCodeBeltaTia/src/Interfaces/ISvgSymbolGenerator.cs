/*
 * Declares building one XML document of SVG symbols from a sequence of symbol items.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using SourceCode.BeltaTia.Svg;
using SourceCode.WebDesigner.Logging;

namespace SourceCode.BeltaTia.Interfaces
{
    internal interface ISvgSymbolGenerator
    {
        XDocument GenerateSymbolFile(IEnumerable<SvgSymbolItem> items);
    }
}
