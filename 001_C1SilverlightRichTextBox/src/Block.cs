using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// The box properties of a block, as its box view reads them: the element's own style
    /// properties under the names of the block's box.
    /// </summary>
    internal static class Block
    {
        public static readonly StyleProperty MarginProperty = C1TextElement.MarginProperty;
        public static readonly StyleProperty PaddingProperty = C1TextElement.PaddingProperty;
        public static readonly StyleProperty BorderThicknessProperty = C1TextElement.BorderThicknessProperty;
        public static readonly StyleProperty BorderBrushProperty = C1TextElement.BorderBrushProperty;
        public static readonly StyleProperty BackgroundProperty = C1TextElement.BackgroundProperty;
    }
}
