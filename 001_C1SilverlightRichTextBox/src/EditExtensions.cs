using System.Collections.Generic;
using System.Linq;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// The edits the rich text box makes on its document: an inline put in at a position, and the
    /// content of a range taken out.
    /// </summary>
    public static class EditExtensions
    {
        /// <summary>
        /// Puts the inline in at the position: a run there is cut in two around it, and a document
        /// or block that holds blocks gets it in its first paragraph (a new one where it has none).
        /// Returns the position after the inline.
        /// </summary>
        public static C1TextPointer InsertInline(C1TextPointer position, C1Inline inline)
        {
            C1TextPointer at = position;
            if (at.Element.IsLeaf)
            {
                at = at.Element.Split(at.Offset, false);
            }
            else if (!(at.Element is C1Paragraph) && !(at.Element is C1Inline))
            {
                C1TextElement paragraph = at.Element.Children.ElementAtOrDefault(System.Math.Min(at.Offset, at.Element.Children.Count - 1)) as C1Paragraph;
                if (paragraph == null)
                {
                    paragraph = new C1Paragraph();
                    at.Element.Children.Insert(at.Offset, paragraph);
                }
                at = at.Offset < at.Element.Children.Count && at.Element.Children[at.Offset] == paragraph ? paragraph.ContentStart : paragraph.ContentEnd;
            }
            at.Element.Children.Insert(at.Offset, inline);
            return new C1TextPointer(at.Element, at.Offset + 1);
        }

        /// <summary>
        /// Takes out the content of the range: the text of the runs at its ends and every element
        /// wholly inside it. Where it ran across two blocks of one kind, they are joined.
        /// </summary>
        public static void Delete(C1TextRange range)
        {
            if (range.IsEmpty)
            {
                return;
            }
            C1TextPointer start = range.Start;
            C1TextPointer end = range.End;
            C1Block startBlock = Block(start.Element);
            C1Block endBlock = Block(end.Element);

            int first = start.Symbol;
            int last = end.Symbol;
            List<C1TextElement> whole = start.Element.Root.EnumerateSubtree()
                .Where(e => e.Parent != null && first <= new C1TextPointer(e.Parent, e.Index).Symbol && new C1TextPointer(e.Parent, e.Index + 1).Symbol <= last)
                .ToList();
            // Only the outermost: those inside go with them.
            whole = whole.Where(e => !whole.Contains(e.Parent)).ToList();

            var cuts = new List<KeyValuePair<C1Run, int[]>>();
            foreach (C1Run run in range.Runs.Where(r => !whole.Contains(r) && !whole.Any(w => r.GetParents().Contains(w))))
            {
                int from = start.Element == run ? start.Offset : 0;
                int to = end.Element == run ? end.Offset : run.Text.Length;
                cuts.Add(new KeyValuePair<C1Run, int[]>(run, new[] { from, to }));
            }
            foreach (var cut in cuts)
            {
                cut.Key.Remove(cut.Value[0], cut.Value[1] - cut.Value[0]);
            }
            foreach (C1TextElement element in whole)
            {
                element.Parent.Children.Remove(element);
            }
            if (startBlock != null && endBlock != null && startBlock != endBlock && startBlock.Parent != null
                && startBlock.NextSibling == endBlock && startBlock.GetType() == endBlock.GetType())
            {
                startBlock.JoinSibling();
            }
        }

        private static C1Block Block(C1TextElement element)
        {
            return element as C1Block ?? element.GetParents().OfType<C1Block>().LastOrDefault();
        }
    }
}
