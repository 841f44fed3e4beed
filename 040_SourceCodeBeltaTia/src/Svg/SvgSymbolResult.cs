/*
 * Pairs a symbol element or whole svg document (Symbol) with the CSS variables generated for it.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.BeltaTia.Svg
{
    internal class SvgSymbolResult
    {
        public XContainer Symbol
        {
            get;
            set;
        }

        public IEnumerable<SvgVariableItem> GeneratedVariables
        {
            get;
            set;
        }
    }
}
