// PATTERN: Virtual Proxy
#region ** imports
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Browser;
using System.Windows.Markup;
#endregion

#region ** TextElement
namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Tag for an HTML or XAML inline element.
    /// </summary>
    public abstract class Tag
    {
        /// <summary> 
        /// Gets the associated element.
        /// Contains comments, Inlines, Paragraphs, Sections and any other TextElement.
        /// </summary>
        /// <value>The element.</value>
        public C1TextElement Element { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tag"/> class.
        /// </summary>
        /// <param name="element">The element.</param>
        protected Tag(C1TextElement element)
        {
            Element = element;
        }
    }

    /// <summary>
    /// Virtual Proxy Pattern Implementation of C1TextElement Start/End tag.
    /// </summary>
    [DebuggerDisplay("StartTag {Element}")]
    public class StartTag : Tag
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartTag"/> class.
        /// </summary>
        /// <param name="element">The element.</param>
        public StartTag(C1TextElement element)
            : base(element)
        {
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            var a = obj as StartTag;
            // Tags are equal when they wrap the very same element instance, not equal elements, so
            // two tags for one element match in hashed collections.
            return a != null && ReferenceEquals(a.Element, Element);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // ORing with int.MinValue sets the sign bit, so a start tag's hash is always negative
            // and differs from the end tag of the same element whenever that element's hash is
            // non-negative. Example: an element hash of 5 gives a start tag hash of int.MinValue +
            // 5, while the end tag keeps 5.
            return Element.GetHashCode() | int.MinValue;
        }
    }

    /// <summary>
    /// Virtual Proxy Pattern Implementation of C1TextElement End tag
    /// </summary>
    [DebuggerDisplay("EndTag {Element}")]
    public class EndTag : Tag
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndTag"/> class.
        /// </summary>
        /// <param name="element">The element.</param>
        public EndTag(C1TextElement element)
            : base(element)
        {
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            var a = obj as EndTag;
            // A StartTag never equals an EndTag, even for the same element, because the type check
            // fails first.
            return a != null && ReferenceEquals(a.Element, Element);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // The plain element hash is kept here so it stays apart from the start tag's hash,
            // which has the sign bit set.
            return Element.GetHashCode();
        }
    }
}
#endregion
