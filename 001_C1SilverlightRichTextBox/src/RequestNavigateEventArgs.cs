using System;
using C1.Silverlight.RichTextBox.Documents;
namespace C1.Silverlight.RichTextBox          
{
    /// <summary>
    /// Provides data for the
    /// <see cref="C1RichTextBox.RequestNavigate"/> event.
    /// </summary>
    public class RequestNavigateEventArgs : EventArgs
    {
        /// <summary>
        /// Create an instance of the 
        /// <see cref="RequestNavigateEventArgs"/> class.
        /// </summary>
        /// <param name="hyperlink">
        /// The <see cref="C1Hyperlink"/> that triggered the
        /// <see cref="C1RichTextBox.RequestNavigate"/> event.
        /// </param>
        public RequestNavigateEventArgs(C1Hyperlink hyperlink)
        {
            // The value passed in is stored unchanged, null included.
            Hyperlink = hyperlink;
        }

        /// <summary>
        /// Gets the hyperlink that triggered the
        /// <see cref="C1RichTextBox.RequestNavigate"/> event.
        /// </summary>
        public C1Hyperlink Hyperlink { get; private set; }
    }
}
