using System.Diagnostics;

namespace SourceCode.BeltaTia.Svg
{
    /// <summary>
    /// This class helps keep track of the css variables for the current symbol. 
    /// </summary>
    [DebuggerDisplay("{Variable}={Value}")]
    public class SvgVariableItem
    {
        /// <summary>
        /// Gets or sets the css variable
        /// </summary>
        public string Variable { get; set; }

        /// <summary>
        /// Gets or sets the value of the css variable
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Container class. for the css variable
    /// </summary>
    internal class SvgVariableData
    {
        /// <summary>
        /// Gets or sets the svg css variable items
        /// </summary>
        public SvgVariableItem[] Items { get; set; }
    }
}
