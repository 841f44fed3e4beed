using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight;
using C1.Silverlight.RichTextBox.Documents;
namespace C1.Silverlight.RichTextBox          
{    
    /// <summary>
    /// Represents a dynamic c1 range style.
    /// </summary>
    public interface IStyleOverride
    {
        /// <summary>
        /// Gets the styles to overlay on the range.
        /// </summary>
        /// <param name="range">
        /// The range for which the styles are being requested.
        /// </param>
        /// <returns>
        /// The c1 range styles to overlay on the range.
        /// </returns>
        IEnumerable<C1RangeStyle> GetStyles(C1TextRange range);
    }
}
