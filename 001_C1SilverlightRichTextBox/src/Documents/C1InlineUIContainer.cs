using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Markup;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Implements an inline UI container element, which serves as inline hosting for arbitrary Microsoft Silverlight framework elements that are not derived from Control. 
    /// </summary>
    [ContentProperty("Child")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1InlineUIContainer : C1Inline
    {
        /// <summary>
        /// Gets or sets the <see cref="FrameworkElement"/> that supplies the content for an <see cref="C1InlineUIContainer"/> object. 
        /// </summary>
        public FrameworkElement Child { get; set; }

        /// <summary>Whether the hosted element may be edited in place; a field that changes only by its own editor is not.</summary>
        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// Get a <see cref="C1TextPointer"/> which is placed immediately before this <see cref="C1TextElement"/>  
        /// </summary>
        public override C1TextPointer ContentStart
        {
            get
            {
                // Content on the left assumes that no text will be added
                return new C1TextPointer(this, 0);
            }
        }

        /// <summary>
        /// Get a <see cref="C1TextPointer"/> which is placed immediately after this <see cref="C1TextElement"/>     
        /// </summary>
        public override C1TextPointer ContentEnd
        {
            get
            {
                // Content on the left assumes that no text will be added
                return new C1TextPointer(this, Child == null ? 0 : 1);
            }
        }

        /// <summary>
        /// Clones this pattern instance to avoid changing element type
        /// Do not Clone children
        /// </summary>
        public override C1TextElement Clone()
        {
            var copy = ShallowClone() as C1InlineUIContainer;
            // The child is shared with the copy, not cloned, so one FrameworkElement ends up
            // referenced by both containers.
            copy.Child = Child;
            return copy;
        }

        /// <summary>
        /// Joins elements with their siblings if possible, using JoinSiblings
        /// Checks if lastTagType can end and if next tag can start
        /// Different for Run and other Inlines
        /// </summary>
        public override void JoinSibling()
        {
            // A UI container is atomic, so merging it with a neighbour is always rejected.
            throw new InvalidOperationException("Invalid join: InlineUIContainer cannot be joined");
        }

        /// <summary>
        /// Split the TextElement at the given offset
        /// </summary>
        /// <param name="offset">offset to split at</param>
        /// <param name="splitEdges">if this is false, if the offset is at the edges of the element, the element will not be split</param>
        /// <returns>returns a pointer to the first element or the last element of the split if it failed</returns>
        public override C1TextPointer Split(int offset, bool splitEdges)
        {
            // splitEdges is forced to false, since the only valid offsets are at the element's
            // edges and such a split is not performed.
            return base.Split(offset, false);
        }

        internal override object GetContent(int index)
        {
            return index == 0 ? Child : null;
        }

        internal override object GetContent(int start, int count)
        {
            // count is ignored because the container holds at most one item.
            return GetContent(start);
        }

        internal override void SetContent(int index, object content)
        {
            var frameworkElement = content as FrameworkElement;
            // Content that is not a FrameworkElement, or any index other than 0, is ignored
            // without an error.
            if (index == 0 && frameworkElement != null)
            {
                Child = frameworkElement;
            }
        }
    }
}
