/*
 * Holds one static list entry: display text, value and a default flag.
 */
namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// For static colleciton
    /// </summary>
    public class StaticItem
    {
        public string Display { get; set; }
        public string Value { get; set; }
        public bool IsDefault { get; set; }
    }
}
