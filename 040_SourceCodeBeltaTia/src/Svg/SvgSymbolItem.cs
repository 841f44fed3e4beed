namespace SourceCode.BeltaTia.Svg
{
    /// <summary>
    /// This class is responsible for the generation of symbols. A symbol corresponds to each icon
    /// </summary>
    internal class SvgSymbolItem
    {
        /// <summary>
        /// Gets or sets the Id corresponding to the svg element
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the svg string
        /// </summary>
        public string SvgXml { get; set; }
    }
}
